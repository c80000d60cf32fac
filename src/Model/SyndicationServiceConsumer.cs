using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TentacleSoftware.Feedsource.Model.Entities;

namespace TentacleSoftware.Feedsource.Model
{
    /// <summary>
    /// Reads and writes the syndicated folders, kept in one XML file in the common application
    /// data folder. Folders that are not custom are put there by the server side.
    /// </summary>
    public class SyndicationServiceConsumer : IDisposable
    {
        private static readonly string StoreFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalraNo", "Feedsource", "SyndicatedFolders.xml");

        private readonly XDocument _store;

        public SyndicationServiceConsumer()
        {
            _store = File.Exists(StoreFile) ? XDocument.Load(StoreFile) : new XDocument(new XElement("Folders"));
        }

        /// <summary>
        /// The stored folders; with syndicatedOnly, only those that are syndicated.
        /// </summary>
        public List<SyndicatedFolderWrapper> GetFolders(bool syndicatedOnly)
        {
            return _store.Root.Elements("Folder")
                .Select(e => new SyndicatedFolderWrapper((string)e.Attribute("Path"), (bool)e.Attribute("IsSyndicated"))
                    {
                        Id = (Guid)e.Attribute("Id"),
                        IsCustom = (bool)e.Attribute("IsCustom"),
                        FileTypeFilter = (string)e.Attribute("FileTypeFilter"),
                        MaxItems = (int)e.Attribute("MaxItems")
                    })
                .Where(f => !syndicatedOnly || f.IsSyndicated)
                .ToList();
        }

        /// <summary>
        /// Adds the folder, or replaces the stored one with its Id.
        /// </summary>
        public void UpdateFolder(SyndicatedFolderWrapper folder)
        {
            var element = new XElement("Folder",
                new XAttribute("Id", folder.Id),
                new XAttribute("Path", folder.Path),
                new XAttribute("IsCustom", folder.IsCustom),
                new XAttribute("IsSyndicated", folder.IsSyndicated),
                new XAttribute("FileTypeFilter", folder.FileTypeFilter ?? string.Empty),
                new XAttribute("MaxItems", folder.MaxItems));
            var stored = Find(folder.Id);
            if (stored != null)
            {
                stored.ReplaceWith(element);
            }
            else
            {
                _store.Root.Add(element);
            }

            Save();
        }

        public void RemoveFolder(Guid id)
        {
            var stored = Find(id);
            if (stored != null)
            {
                stored.Remove();
                Save();
            }
        }

        public void Dispose()
        {
            // Every change is saved as it is made, so nothing is left to write.
        }

        private XElement Find(Guid id)
        {
            return _store.Root.Elements("Folder").FirstOrDefault(e => (Guid)e.Attribute("Id") == id);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            _store.Save(StoreFile);
        }
    }
}
