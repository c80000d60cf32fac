/*
 * Round-trips folders through the consumer's store file. Each using block opens a fresh consumer,
 * which reloads the file, so every check reads what an earlier consumer saved. The fixture removes
 * any existing file before the test and writes its text back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using TentacleSoftware.Feedsource.Model;
using TentacleSoftware.Feedsource.Model.Entities;
using Xunit;

namespace HomeServerConsoleTab.Feedsource.Tests
{
    /// <summary>
    /// Runs against the real store file; one that is already there is put back afterwards.
    /// </summary>
    public class SyndicationServiceConsumerTests : IDisposable
    {
        /// <summary>
        /// Must match the path the consumer builds, since the fixture deletes and restores this
        /// file directly.
        /// </summary>
        private static readonly string StoreFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalraNo", "Feedsource", "SyndicatedFolders.xml");

        private readonly string _saved;

        public SyndicationServiceConsumerTests()
        {
            if (File.Exists(StoreFile))
            {
                _saved = File.ReadAllText(StoreFile);
                File.Delete(StoreFile);
            }
        }

        public void Dispose()
        {
            File.Delete(StoreFile);
            if (_saved != null) File.WriteAllText(StoreFile, _saved);
        }

        private static SyndicatedFolderWrapper Folder(string path, bool isSyndicated)
        {
            // Each folder gets a new Id because UpdateFolder matches stored folders by Id.
            return new SyndicatedFolderWrapper(path, isSyndicated) { Id = Guid.NewGuid(), IsCustom = true };
        }

        [Fact]
        public void FoldersAreStoredEditedAndRemoved()
        {
            var music = Folder("/srv/music", true);
            var photos = Folder("/srv/photos", false);
            using (var ssc = new SyndicationServiceConsumer())
            {
                ssc.UpdateFolder(music);
                ssc.UpdateFolder(photos);
            }

            // Saving the same edited object again replaces its stored element instead of adding
            // one, so the count below stays 2.
            music.FileTypeFilter = "*.mp3;*.ogg";
            music.MaxItems = 250;
            using (var ssc = new SyndicationServiceConsumer())
            {
                ssc.UpdateFolder(music);
            }

            using (var ssc = new SyndicationServiceConsumer())
            {
                var stored = ssc.GetFolders(false);
                Assert.Equal(2, stored.Count);
                var storedMusic = stored.Single(f => f.Id == music.Id);
                Assert.Equal("/srv/music", storedMusic.Path);
                Assert.True(storedMusic.IsCustom);
                Assert.True(storedMusic.IsSyndicated);
                // IsChanged is neither written nor read by the store, so loaded folders have it
                // false.
                Assert.False(storedMusic.IsChanged);
                Assert.Equal("*.mp3;*.ogg", storedMusic.FileTypeFilter);
                Assert.Equal(250, storedMusic.MaxItems);
                // Photos kept the default of 100, which was written and read back.
                Assert.Equal(100, stored.Single(f => f.Id == photos.Id).MaxItems);

                // Only music is syndicated, so the filtered list holds just its Id.
                Assert.Equal(new[] { music.Id }, ssc.GetFolders(true).Select(f => f.Id));

                ssc.RemoveFolder(photos.Id);
            }

            using (var ssc = new SyndicationServiceConsumer())
            {
                // Removal saved the file at once, so a new consumer no longer sees photos.
                Assert.Equal(new[] { music.Id }, ssc.GetFolders(false).Select(f => f.Id));
            }
        }
    }
}
