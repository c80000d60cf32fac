/*
 * Holds the state behind a console tab for syndicated folders, the server's internal and external
 * HTTPS addresses and license details, and raises change notifications for data binding.
 * ModelLoadSettings fills the address fields synchronously from the machine name, the home server
 * domain name and the IIS default web site's first secure binding. It then reloads the folder list
 * from SyndicationServiceConsumer on a delegate started with BeginInvoke. Adding or removing
 * custom folders, or editing any subscribed folder, marks folders as changed and raises
 * SettingsChanged; ModelCommitChanges later sends those changes and the queued removal ids to the
 * service and raises CommitChanges. The license command raises LicenseRegistered with the entered
 * email and key, and ModelLicenseChanged stores the result and clears both inputs.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Input;
    using Events;
    using log4net;
    using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Validation;
    using Microsoft.HomeServer.SDK.Interop.v1;
    using System.ComponentModel;
    using TentacleLicense.Common.Types;
    using TentacleSoftware.Feedsource.Model;
    using TentacleSoftware.Feedsource.Model.Entities;

    #region ContentSyndicationViewModel

    /// <summary>
    ///   A view model for the Content Syndication data...
    /// </summary>
    public class ContentSyndicationViewModel : INotifyPropertyChanged 
    {
        #region constants and private fields
        /// <summary>
        ///   The local logger for this tab provider.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region routed commands
        /// <summary>
        /// Command defining that a submitted folder path may be added to the database.
        /// </summary>
        public static RoutedCommand AddCustomFolder = new RoutedCommand();

        /// <summary>
        /// Command defining that a custom folder may be removed from the database.
        /// </summary>
        public static RoutedCommand RemoveCustomFolder = new RoutedCommand();

        /// <summary>
        /// Command defining that a license may be registered from the input fields.
        /// </summary>
        public static RoutedCommand RegisterLicense = new RoutedCommand();
        #endregion
        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the folder model.
        /// </summary>
        public DispatchedObservableCollection<SyndicatedFolderWrapper> Folders
        {
            get
            {
                return this._folders;
            }

            private set
            {
                // Compares references, so assigning the same collection instance raises no
                // notification.
                if (this._folders != value)
                {
                    this._folders = value;
                    this.InvokePropertyChanged("Folders");
                }
            }
        }

        /// <summary>
        /// Gets or sets the removed model.
        /// </summary>
        public DispatchedObservableCollection<Guid> Removed
        {
            get
            {
                return this._removed;
            }

            private set
            {
                if (this._removed != value)
                {
                    this._removed = value;
                    this.InvokePropertyChanged("Deleted");
                }
            }
        }

        /// <summary>
        /// Gets or sets the default web site host header (Internal)
        /// </summary>
        public string DefaultWebSiteHostHeader
        {
            get
            {
                return this._defaultWebSiteHostHeader;
            }

            set
            {
                if (this._defaultWebSiteHostHeader != value)
                {
                    this._defaultWebSiteHostHeader = value;
                    // Both composed URLs read the host header or port, so a binding view of either
                    // would go stale unless both are re-announced here.
                    this.InvokePropertyChanged("DefaultWebSiteHostHeader");
                    this.InvokePropertyChanged("ExternalUrl");
                    this.InvokePropertyChanged("InternalUrl");
                }
            }
        }

        /// <summary>
        /// Gets or sets the default web site SSL port (Internal)
        /// </summary>
        public int DefaultWebSiteSslPort
        {
            get
            {
                return this._defaultWebSiteSslPort;
            }

            set
            {
                if (this._defaultWebSiteSslPort != value)
                {
                    this._defaultWebSiteSslPort = value;
                    this.InvokePropertyChanged("DefaultWebSiteSslPort");
                    // The port decides whether either URL carries an explicit ":port" suffix, so
                    // both are re-announced.
                    this.InvokePropertyChanged("ExternalUrl");
                    this.InvokePropertyChanged("InternalUrl");
                }
            }
        }

        /// <summary>
        /// Gets or sets the server domain name (External)
        /// </summary>
        public string ServerDomainName
        {
            get
            {
                return this._serverDomainName;
            }

            set
            {
                Uri outUri;
                if(value != null && Uri.TryCreate(value, UriKind.Absolute, out outUri))
                {
                    value = outUri.DnsSafeHost;
                }
                // The comparison uses the normalised value, so assigning a URI whose host matches
                // the stored name raises no notification.
                if (this._serverDomainName != value)
                {
                    this._serverDomainName = value;
                    this.InvokePropertyChanged("ServerDomainName");
                    // InternalUrl uses ServerName rather than the domain, so only ExternalUrl
                    // needs re-announcing.
                    this.InvokePropertyChanged("ExternalUrl");
                }
            }
        }

        /// <summary>
        /// Gets the external URL (External)
        /// </summary>
        public string ExternalUrl
        {
            get
            {
                // A null or empty domain skips all composition and yields the fixed message at the
                // end, even when a host header is known.
                if (!string.IsNullOrEmpty(ServerDomainName))
                {
                    // Ports 443 and 0 both count as the default HTTPS port; 0 is the field's value
                    // until a secure binding has been read.
                    if (DefaultWebSiteSslPort == 443 || DefaultWebSiteSslPort == 0)
                    {
                        if (string.IsNullOrEmpty(DefaultWebSiteHostHeader))
                        {
                            return string.Format(@"https://{0}/Feedsource", ServerDomainName);
                        }
                    }

                    StringBuilder urlBuilder = new StringBuilder();
                    urlBuilder.Append(@"https://");
                    urlBuilder.Append(string.IsNullOrEmpty(DefaultWebSiteHostHeader) ? ServerDomainName : DefaultWebSiteHostHeader);
                    // Appends ":port" only for a non-default port, repeating the same 443-or-0
                    // rule as the short form above.
                    urlBuilder.Append(DefaultWebSiteSslPort == 443 || DefaultWebSiteSslPort == 0 ? string.Empty : string.Concat(@":", DefaultWebSiteSslPort));
                    urlBuilder.Append(@"/Feedsource");
                    return urlBuilder.ToString();
                }

                // This text is returned in place of a URL, so callers binding to ExternalUrl
                // receive it as an ordinary string.
                return @"Domain name not configured";
            }
        }


        /// <summary>
        /// Gets or sets the server name (Internal)
        /// </summary>
        public string ServerName
        {
            get
            {
                return this._serverName;
            }

            set
            {
                if (this._serverName != value)
                {
                    this._serverName = value;
                    this.InvokePropertyChanged("ServerName");
                    this.InvokePropertyChanged("InternalUrl");
                }
            }
        }

        /// <summary>
        /// Gets the internal url (Internal)
        /// </summary>
        public string InternalUrl
        {
            get
            {
                if (DefaultWebSiteSslPort == 443 || DefaultWebSiteSslPort == 0)
                {
                    return string.Format(@"https://{0}/Feedsource", ServerName);
                }

                return string.Format(@"https://{0}:{1}/Feedsource", ServerName, DefaultWebSiteSslPort);
            }
        }

        /// <summary>
        /// Gets the version string
        /// </summary>
        public string Version
        {
            get
            {
                return string.Format("v{0}", Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        /// <summary>
        /// Gets or sets the CustomFolderPath as a string (Folder Mapping)
        /// </summary>
        public string CustomFolderPath
        {
            get
            {
                return this._customFolderPath;
            }

            set
            {
                if (this._customFolderPath != value)
                {
                    // Cleared to empty by AddCustomFolderExecuted after a successful add, which
                    // turns the AddCustomFolder command off until a new path is typed.
                    this._customFolderPath = value;
                    this.InvokePropertyChanged("CustomFolderPath");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the LicensedUser.
        /// </summary>
        public string LicenseUser
        {
            get
            {
                return this._licenseUser;
            }

            set
            {
                if (this._licenseUser != value)
                {
                    this._licenseUser = value;
                    this.InvokePropertyChanged("LicenseUser");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the LicenseType.
        /// </summary>
        public TentacleLicenseType LicenseType
        {
            get
            {
                return this._licenseType;
            }

            set
            {
                if (this._licenseType != value)
                {
                    this._licenseType = value;
                    this.InvokePropertyChanged("LicenseType");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the license expiry.
        /// </summary>
        public DateTime LicenseExpiry
        {
            get
            {
                return this._licenseExpiry;
            }

            set
            {
                if (this._licenseExpiry != value)
                {
                    this._licenseExpiry = value;
                    this.InvokePropertyChanged("LicenseExpiry");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the license is valid.
        /// </summary>
        public bool LicenseIsValid
        {
            get
            {
                return this._licenseIsValid;
            }

            set
            {
                if (this._licenseIsValid != value)
                {
                    // Set true only when ModelLicenseChanged receives non-null arguments and false
                    // when it receives null.
                    this._licenseIsValid = value;
                    this.InvokePropertyChanged("LicenseIsValid");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the RegisteredEmailAddress.
        /// </summary>
        public string RegisteredEmailAddress
        {
            get
            {
                return this._registeredEmailAddress;
            }

            set
            {
                if (this._registeredEmailAddress != value)
                {
                    // Together with LicenseText, this must be non-empty for RegisterLicense to
                    // execute, and both are cleared whenever ModelLicenseChanged runs.
                    this._registeredEmailAddress = value;
                    this.InvokePropertyChanged("RegisteredEmailAddress");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the license key.
        /// </summary>
        public string LicenseText
        {
            get
            {
                return this._licenseText;
            }

            set
            {
                if (this._licenseText != value)
                {
                    // Passed unchanged as the key in the NewLicenseEventArgs raised by
                    // InvokeLicenseRegistered; no format check happens in this class.
                    this._licenseText = value;
                    this.InvokePropertyChanged("LicenseText");
                }
            }
        }
        #endregion

        #region private model collections
        /// <summary>
        /// The syndicated folders model.
        /// </summary>
        private DispatchedObservableCollection<SyndicatedFolderWrapper> _folders = new DispatchedObservableCollection<SyndicatedFolderWrapper>();

        /// <summary>
        /// Collection of folder ids to remove from the model...
        /// </summary>
        private DispatchedObservableCollection<Guid> _removed = new DispatchedObservableCollection<Guid>();
        #endregion

        #region backing fields
        /// <summary>
        ///   The custom folder path
        /// </summary>
        private string _customFolderPath;

        /// <summary>
        /// The server name
        /// </summary>
        private string _serverName;

        /// <summary>
        /// The server domain name
        /// </summary>
        private string _serverDomainName;

        /// <summary>
        /// The default web site host header
        /// </summary>
        private string _defaultWebSiteHostHeader;

        /// <summary>
        /// The default web site SSL port
        /// </summary>
        private int _defaultWebSiteSslPort;

        /// <summary>
        ///   The user.
        /// </summary>
        private string _licenseUser;

        /// <summary>
        ///   The license type.
        /// </summary>
        private TentacleLicenseType _licenseType;

        /// <summary>
        ///   The license expiry.
        /// </summary>
        private DateTime _licenseExpiry;

        /// <summary>
        ///   The license is valid.
        /// </summary>
        private bool _licenseIsValid;

        /// <summary>
        ///   The registered email address.
        /// </summary>
        private string _registeredEmailAddress;

        /// <summary>
        ///   The license key.
        /// </summary>
        private string _licenseText;
        #endregion

        #region constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentSyndicationViewModel"/> class.
        /// </summary>
        public ContentSyndicationViewModel()
        {
            // Leaves every field at its initializer or default; the address and folder data arrive
            // later through ModelLoadSettings, and the license data through ModelLicenseChanged.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Instantiating");
            }
        }

        #endregion

        #region field supporting event implementation(s)

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Supporting field for event <see cref="PropertyChanged"/>.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Event indicating that a value on the view model has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler old;
                // Lock-free subscribe: build a new delegate from the value read, and store it only
                // if the field still holds that value. If another thread changed the field in
                // between, CompareExchange returns the newer delegate and the loop retries, so
                // concurrent subscriptions are never lost.
                PropertyChangedEventHandler current = this.propertyChanged;
                do
                {
                    old = current;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(old, value);
                    current = Interlocked.CompareExchange(ref this.propertyChanged, combined, old);
                }
                while (current != old);
            }

            remove
            {
                PropertyChangedEventHandler old;
                // Same compare-and-retry loop as add; removing a handler that is not subscribed
                // leaves the delegate unchanged and the loop exits on the first pass.
                PropertyChangedEventHandler current = this.propertyChanged;
                do
                {
                    old = current;
                    PropertyChangedEventHandler toRemove = (PropertyChangedEventHandler)Delegate.Remove(old, value);
                    current = Interlocked.CompareExchange(ref this.propertyChanged, toRemove, old);
                }
                while (current != old);
            }
        }

        /// <summary>
        /// Private method for invoking event <see cref="PropertyChanged"/> - Notify the listener that the property has changed.
        /// </summary>
        /// <param name="property">The property that has changed.</param>
        private void InvokePropertyChanged(string property)
        {
            // Copies the delegate to a local so a concurrent unsubscribe cannot null the field
            // between the check and the call; handlers run on whichever thread assigned the
            // property.
            PropertyChangedEventHandler handler = this.propertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region SettingsChanged

        /// <summary>
        /// Supporting field for event <see cref="SettingsChanged"/>.
        /// </summary>
        private SettingsChangedEventHandler settingsChanged;

        /// <summary>
        ///   Event implementation
        /// </summary>
        public event SettingsChangedEventHandler SettingsChanged
        {
            add
            {
                SettingsChangedEventHandler old;
                // Same compare-and-retry subscription as PropertyChanged, applied to the settings
                // delegate.
                SettingsChangedEventHandler current = this.settingsChanged;
                do
                {
                    old = current;
                    SettingsChangedEventHandler combined = (SettingsChangedEventHandler)Delegate.Combine(old, value);
                    current = Interlocked.CompareExchange(ref this.settingsChanged, combined, old);
                }
                while (current != old);
            }

            remove
            {
                SettingsChangedEventHandler old;
                SettingsChangedEventHandler current = this.settingsChanged;
                do
                {
                    old = current;
                    SettingsChangedEventHandler toRemove = (SettingsChangedEventHandler)Delegate.Remove(old, value);
                    current = Interlocked.CompareExchange(ref this.settingsChanged, toRemove, old);
                }
                while (current != old);
            }
        }

        /// <summary>
        /// Private method for invoking event <see cref="SettingsChanged"/> - Notify the listener that the dirty state may have changed.
        /// </summary>
        private void InvokeSettingsChanged()
        {
            // Raised after folder additions, removals and edits so the listener can re-evaluate
            // whether there are unsaved settings.
            SettingsChangedEventHandler handler = this.settingsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion

        #region CommitChanges

        /// <summary>
        /// Supporting field for event <see cref="CommitChanges"/>.
        /// </summary>
        private CommitChangesEventHandler commitChanges;

        /// <summary>
        ///   Event implementation
        /// </summary>
        public event CommitChangesEventHandler CommitChanges
        {
            add
            {
                CommitChangesEventHandler old;
                // Same compare-and-retry subscription as PropertyChanged, applied to the commit
                // delegate.
                CommitChangesEventHandler current = this.commitChanges;
                do
                {
                    old = current;
                    CommitChangesEventHandler combined = (CommitChangesEventHandler)Delegate.Combine(old, value);
                    current = Interlocked.CompareExchange(ref this.commitChanges, combined, old);
                }
                while (current != old);
            }

            remove
            {
                CommitChangesEventHandler old;
                CommitChangesEventHandler current = this.commitChanges;
                do
                {
                    old = current;
                    CommitChangesEventHandler toRemove = (CommitChangesEventHandler)Delegate.Remove(old, value);
                    current = Interlocked.CompareExchange(ref this.commitChanges, toRemove, old);
                }
                while (current != old);
            }
        }

        /// <summary>
        /// Private method for invoking event <see cref="CommitChanges"/> - Notify the listener model that the view has changed.
        /// </summary>
        private void InvokeCommitChanges()
        {
            // Raised at the end of every ModelCommitChanges, including calls where no folder work
            // was pending.
            CommitChangesEventHandler handler = this.commitChanges;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion

        #region LicenseRegistered

        /// <summary>
        /// Supporting field for event <see cref="LicenseRegistered"/>.
        /// </summary>
        private LicenseRegisteredEventHandler licenseRegistered;

        /// <summary>
        ///   Event implementation
        /// </summary>
        public event LicenseRegisteredEventHandler LicenseRegistered
        {
            add
            {
                LicenseRegisteredEventHandler old;
                // Same compare-and-retry subscription as PropertyChanged, applied to the license
                // delegate.
                LicenseRegisteredEventHandler current = this.licenseRegistered;
                do
                {
                    old = current;
                    LicenseRegisteredEventHandler combined = (LicenseRegisteredEventHandler)Delegate.Combine(old, value);
                    current = Interlocked.CompareExchange(ref this.licenseRegistered, combined, old);
                }
                while (current != old);
            }

            remove
            {
                LicenseRegisteredEventHandler old;
                LicenseRegisteredEventHandler current = this.licenseRegistered;
                do
                {
                    old = current;
                    LicenseRegisteredEventHandler toRemove = (LicenseRegisteredEventHandler)Delegate.Remove(old, value);
                    current = Interlocked.CompareExchange(ref this.licenseRegistered, toRemove, old);
                }
                while (current != old);
            }
        }

        /// <summary>
        /// Private method for invoking event <see cref="LicenseRegistered"/> - Notify the listener a new license has been registered.
        /// </summary>
        private void InvokeLicenseRegistered()
        {
            LicenseRegisteredEventHandler handler = this.licenseRegistered;
            if (handler != null)
            {
                // Sends the email and key as they stand at this moment; ModelLicenseChanged clears
                // both properties afterwards.
                handler(this, new NewLicenseEventArgs(this.RegisteredEmailAddress, this.LicenseText));
            }
        }
        #endregion

        #endregion

        #region delegate- and event handling methods
        #region commands
        /// <summary>
        /// Leaves CanExecute false and the event unhandled unless the path is non-empty and
        /// FolderExistsValidation reports it valid, so the command stays disabled for empty or
        /// rejected paths.
        /// </summary>
        public void AddCustomFolderCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FolderExistsValidation folderExistsValidation = new FolderExistsValidation();
            if (!string.IsNullOrEmpty(CustomFolderPath) && folderExistsValidation.Validate(CustomFolderPath, null).IsValid)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        public void AddCustomFolderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            FolderExistsValidation folderExistsValidation = new FolderExistsValidation();
            // Repeats the CanExecute test, so an invocation with an invalid or empty path adds
            // nothing and leaves the event unhandled.
            if (!string.IsNullOrEmpty(CustomFolderPath) && folderExistsValidation.Validate(CustomFolderPath, null).IsValid)
            {
                // A fresh Guid identifies the folder, IsChanged makes the next ModelCommitChanges
                // send it through UpdateFolder, and IsCustom makes it eligible for
                // RemoveCustomFolder.
                SyndicatedFolderWrapper syndicatedFolder = new SyndicatedFolderWrapper(CustomFolderPath, false)
                    {
                        Id = Guid.NewGuid(),
                        IsChanged = true,
                        IsCustom = true
                    };
                // Subscribing lets later edits to this folder mark it changed and raise
                // SettingsChanged, the same as folders loaded from the service.
                syndicatedFolder.PropertyChanged += this.FolderPropertyChanged;
                this.Folders.Add(syndicatedFolder);
                this.InvokeSettingsChanged();
                this.InvokePropertyChanged("Folders");
                CustomFolderPath = string.Empty;
                e.Handled = true;
            }
        }

        public void RemoveCustomFolderCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a Guid parameter is considered; any other parameter type leaves the command
            // disabled.
            if (e.Parameter != null && e.Parameter is Guid)
            {
                // Looks the folder up by id in the current list; a missing id or a folder without
                // IsCustom leaves the command disabled.
                var repoFolder = this._folders.Where(f => f.Id == (Guid)e.Parameter).FirstOrDefault();
                if (repoFolder != null && repoFolder.IsCustom)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        public void RemoveCustomFolderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter is Guid)
            {
                SyndicatedFolderWrapper repoFolder = this._folders.Where(f => f.Id == (Guid)e.Parameter).FirstOrDefault();
                if (repoFolder != null && repoFolder.IsCustom)
                {
                    // The id is queued rather than removed at once, so the service is only told
                    // during ModelCommitChanges. A custom folder added and removed before a commit
                    // still has its id queued, so RemoveFolder receives an id that never went
                    // through UpdateFolder.
                    this._removed.Add(repoFolder.Id);
                    repoFolder.IsChanged = true;
                    // Unsubscribes before taking the folder out of the list, so later changes to
                    // the detached wrapper no longer raise SettingsChanged.
                    repoFolder.PropertyChanged -= this.FolderPropertyChanged;
                    // Once out of Folders, the wrapper is skipped by the UpdateFolder loop in
                    // ModelCommitChanges even though its IsChanged flag is set.
                    this.Folders.Remove(repoFolder);
                    this.InvokeSettingsChanged();
                    this.InvokePropertyChanged("Folders");
                    e.Handled = true;
                }

            }
        }

        public void RegisterLicenseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only checks that both fields are non-empty; the content is not validated here.
            if (!string.IsNullOrEmpty(this.RegisteredEmailAddress)
                && !string.IsNullOrEmpty(this.LicenseText))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        public void RegisterLicenseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.RegisteredEmailAddress)
                && !string.IsNullOrEmpty(this.LicenseText))
            {
                this.InvokeLicenseRegistered();
                e.Handled = true;
            }
        }
        #endregion

        #region Model events

        public void ModelCommitChanges(object sender, EventArgs args)
        {
            // The service consumer is only created when some folder is flagged or a removal is
            // queued; otherwise the method goes straight to raising CommitChanges.
            if (this.Folders.Any(f => f.IsChanged) || this.Removed.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("ModelCommitChanges");
                }

                using (SyndicationServiceConsumer ssc = new SyndicationServiceConsumer())
                {
                    // Updates are sent before removals. Each folder's flag is reset right after
                    // its own UpdateFolder, so if a call throws, earlier folders stay committed
                    // and later ones keep IsChanged. The exception then leaves the method before
                    // Removed is cleared or CommitChanges is raised.
                    foreach (SyndicatedFolderWrapper folder in this.Folders.Where(f => f.IsChanged))
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug(string.Format("Changed: {0}", folder.Path));
                        }

                        ssc.UpdateFolder(folder);
                        folder.IsChanged = false;
                    }

                    foreach (Guid removed in this.Removed)
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug(string.Format("Removed: {0}", removed));
                        }

                        ssc.RemoveFolder(removed);
                    }

                    // Cleared after the loop, since a collection cannot be modified while it is
                    // being enumerated, and only once every RemoveFolder call has returned.
                    this.Removed.Clear();
                }
            }

            // Notify listeners that the changes should be committed...
            this.InvokeCommitChanges();
        }

        /// <summary>
        /// The web site properties are read on the calling thread so both URLs are ready when this
        /// returns. The folder reload runs through BeginInvoke with no callback, so nothing waits
        /// for it; its exceptions are caught inside PopulateSyndicatedFolders.
        /// </summary>
        public void ModelLoadSettings(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("ModelLoadSettings");
            }

            // Fire and forget this method (finish later, but we must have default web site information)...
            this.PopulateDefaultWebSiteProperties();
            AsyncMethodCaller worker = new AsyncMethodCaller(PopulateSyndicatedFolders);
            worker.BeginInvoke(null, null);
        }

        /// <summary>
        /// Parameterless delegate type whose only use is to start PopulateSyndicatedFolders through
        /// BeginInvoke.
        /// </summary>
        private delegate void AsyncMethodCaller();

        /// <summary>
        /// Rebuilds Folders from the service. It unsubscribes from the old wrappers, clears the
        /// list, adds the service's folders and resubscribes to each of them. Unsaved IsChanged
        /// edits on the old wrappers are lost with the Clear, while ids already in Removed stay
        /// queued.
        /// </summary>
        private void PopulateSyndicatedFolders()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("PopulateSyndicatedFolders()");
            }

            try
            {
                // Clear our folders...
                if (this.Folders != null)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Unsubscribing from FolderPropertyChanged events");
                    }

                    // Detaching first keeps the discarded wrappers from marking themselves changed
                    // or raising SettingsChanged after they leave the list.
                    foreach (SyndicatedFolderWrapper folder in this.Folders)
                    {
                        folder.PropertyChanged -= this.FolderPropertyChanged;
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Instantiating SyndicationServiceConsumer");
                    }

                    // Load our folders collection...
                    using (SyndicationServiceConsumer ssc = new SyndicationServiceConsumer())
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("SyndicationServiceConsumer instantiated");
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Clearing Folders");
                        }

                        // Clearing happens only after the consumer has been created, so if
                        // construction throws, the existing list is kept.
                        this.Folders.Clear();

                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Adding Folders from SyndicationServiceConsumer");
                        }

                        // If GetFolders fails partway, the folders added so far stay in the list
                        // without the change handler, because resubscription only comes after the
                        // full load.
                        foreach (SyndicatedFolderWrapper folder in ssc.GetFolders(false))
                        {
                            this.Folders.Add(folder);
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Disposing SyndicationServiceConsumer");
                        }
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("SyndicationServiceConsumer disposed");
                    }

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Subscribing to FolderPropertyChanged events");
                    }

                    // Every newly loaded wrapper is subscribed, so edits after the load mark it
                    // changed for the next commit.
                    foreach (SyndicatedFolderWrapper folder in this.Folders)
                    {
                        folder.PropertyChanged += this.FolderPropertyChanged;
                    }
                }
                else
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Folders was null");
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, because this runs with no caller waiting for
                // its result.
                if (Log.IsErrorEnabled)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Each assignment goes through a property setter, so bound URLs update step by step. An
        /// exception is only logged at debug level and swallowed, which leaves later fields at
        /// their earlier values; if GetDomainName throws, ServerName is set while the domain,
        /// header and port are not.
        /// </summary>
        private void PopulateDefaultWebSiteProperties()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("PopulateDefaultWebSiteProperties()");
            }

            try
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Retrieving Environment.Machinename");
                }

                ServerName = Environment.MachineName;
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Server name is " + ServerName);
                }

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Retrieving WHSInfoClass().GetDomainName()");
                }

                // The ServerDomainName setter reduces an absolute URI to its host before storing
                // it.
                ServerDomainName = new WHSInfoClass().GetDomainName();
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Server domain name is " + ServerDomainName);
                }

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Retrieving IIS://localhost/w3svc/1 DirectoryEntry");
                }

                // Read the secure bindings of the default web site from the IIS metabase...
                using (DirectoryEntry defaultWebSite = new DirectoryEntry("IIS://localhost/w3svc/1"))
                {
                    PropertyValueCollection bindingsValue = defaultWebSite.Properties["SecureBindings"];
                    if (bindingsValue.Count >= 1)
                    {
                        string[] bindingProperties = bindingsValue[0].ToString().Split(':');

                        // A value with fewer than three colon-separated parts throws at index 2
                        // and lands in the catch, leaving both header and port unchanged.
                        if (!string.IsNullOrEmpty(bindingProperties[2]))
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("Setting DefaultWebSiteHostHeader to " + bindingProperties[2]);
                            }

                            // An empty header part leaves the previous header in place rather than
                            // clearing it.
                            DefaultWebSiteHostHeader = bindingProperties[2];
                        }

                        int port;
                        // A non-numeric port part likewise keeps the previous port, which is 0 on
                        // first load and is then treated as 443 by both URLs.
                        if (int.TryParse(bindingProperties[1], out port))
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("Setting DefaultWebSiteSslPort to " + port);
                            }

                            DefaultWebSiteSslPort = port;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(exception.Message);
                }
            }
        }

        private void FolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change other than IsChanged marks the folder and raises
            // SettingsChanged. Without the filter, setting IsChanged here would re-enter this
            // handler if the wrapper reports that property.
            if (e.PropertyName != "IsChanged" && sender is SyndicatedFolderWrapper)
            {
                SyndicatedFolderWrapper folder = sender as SyndicatedFolderWrapper;
                folder.IsChanged = true;
                InvokeSettingsChanged();
            }
        }

        public void ModelLicenseChanged(object sender, LicenseEventArgs args)
        {
            // Non-null arguments mean a valid license and its details are copied. Null only clears
            // LicenseIsValid, leaving the earlier user, type and expiry in place.
            if (args != null)
            {
                this.LicenseIsValid = true;
                this.LicenseUser = args.LicensedUser;
                this.LicenseType = args.LicenseType;
                this.LicenseExpiry = args.LicenseExpiry;
            }
            else
            {
                this.LicenseIsValid = false;
            }

            // The inputs are cleared in both cases, which disables RegisterLicense until both are
            // entered again.
            this.RegisteredEmailAddress = string.Empty;
            this.LicenseText = string.Empty;
        }
        #endregion
        #endregion
    }
    #endregion
}
