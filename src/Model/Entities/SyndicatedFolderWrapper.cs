/*
 * Holds one syndicated folder's settings for editing and tells bound views of each change. Every
 * setter except Path's goes through Set, which stores the value and raises PropertyChanged only
 * when it differs; the path and first syndication state are given once, at construction, without
 * any notification.
 */
using System;
using System.ComponentModel;

namespace TentacleSoftware.Feedsource.Model.Entities
{
    /// <summary>
    /// A folder syndicated as a feed, with the settings the page edits. Every setter raises
    /// PropertyChanged with the property's name when the value changes.
    /// </summary>
    public class SyndicatedFolderWrapper : INotifyPropertyChanged
    {
        private Guid _id;
        private bool _isCustom;
        private bool _isChanged;
        private bool _isSyndicated;
        // Empty means every file; otherwise entries such as '*.jpg;desktop.ini'.
        private string _fileTypeFilter = string.Empty;
        /// <summary>
        /// New folders start capped at 100 items; reading from the store overwrites this with the
        /// saved value.
        /// </summary>
        private int _maxItems = 100;

        public SyndicatedFolderWrapper(string path, bool isSyndicated)
        {
            Path = path;
            _isSyndicated = isSyndicated;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Path { get; private set; }

        public Guid Id
        {
            get { return _id; }
            set { Set(ref _id, value, "Id"); }
        }

        public bool IsCustom
        {
            get { return _isCustom; }
            set { Set(ref _isCustom, value, "IsCustom"); }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { Set(ref _isChanged, value, "IsChanged"); }
        }

        public bool IsSyndicated
        {
            get { return _isSyndicated; }
            set { Set(ref _isSyndicated, value, "IsSyndicated"); }
        }

        public string FileTypeFilter
        {
            get { return _fileTypeFilter; }
            set { Set(ref _fileTypeFilter, value, "FileTypeFilter"); }
        }

        public int MaxItems
        {
            get { return _maxItems; }
            set { Set(ref _maxItems, value, "MaxItems"); }
        }

        private void Set<T>(ref T field, T value, string property)
        {
            // The static Equals handles nulls and value types, so setting MaxItems to 100 when it
            // is already 100 raises nothing, while replacing an empty filter with null does.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // Copying the handler to a local keeps a subscriber removed between the check and the
            // call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
