/*
 * Hosts the settings tab and relays events between the console and a ContentSyndicationViewModel
 * it creates and sets as DataContext. Console calls to the Control* handlers are logged and
 * re-raised as CommitChanges, LoadSettings and LicenseChanged, which the constructor subscribes
 * the model to. The model's SettingsChanged and LicenseRegistered are passed back out under the
 * same names. Command bindings send custom-folder and license commands to the model. Only the
 * constructor taking IConsoleServices sets up this wiring; the parameterless one just loads the
 * XAML.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.ViewModel;
using System.Windows.Forms;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Events;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.Properties;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource
{
    /// <summary>
    /// Interaction logic for SettingsTabUserControl.xaml
    /// </summary>
    public partial class SettingsTabUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The IsDebugEnabled checks below skip debug calls entirely when debug logging is off.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IConsoleServices _services;
        private readonly ContentSyndicationViewModel _model;

        public SettingsTabUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before handlers and
        /// bindings are attached.
        /// </summary>
        public SettingsTabUserControl(IConsoleServices services) : this()
        {
            if (Log.IsDebugEnabled) Log.Debug("Instantiating");

            _services = services;
            _model = new ContentSyndicationViewModel();
            _model.SettingsChanged += this.ModelSettingsChanged;
            _model.LicenseRegistered += this.ModelLicenseRegistered;
            // The model listens to this control's own events, so commit, load and license changes
            // reach it only through the Invoke methods below.
            this.CommitChanges += _model.ModelCommitChanges;
            this.LoadSettings += _model.ModelLoadSettings;
            this.LicenseChanged += _model.ModelLicenseChanged;

            this.DataContext = _model;
            // Each binding pairs a routed command with the model's execute and can-execute
            // handlers, so the model decides whether a command is enabled and what it does.
            this.CommandBindings.Add(new CommandBinding(ContentSyndicationViewModel.AddCustomFolder, _model.AddCustomFolderExecuted, _model.AddCustomFolderCanExecute));
            this.CommandBindings.Add(new CommandBinding(ContentSyndicationViewModel.RemoveCustomFolder, _model.RemoveCustomFolderExecuted, _model.RemoveCustomFolderCanExecute));
            this.CommandBindings.Add(new CommandBinding(ContentSyndicationViewModel.RegisterLicense, _model.RegisterLicenseExecuted, _model.RegisterLicenseCanExecute));
        }

        public event SettingsChangedEventHandler SettingsChanged;
        private void InvokeSettingsChanged()
        {
            // Copying the delegate to a local keeps a subscriber that detaches after the null
            // check from causing a null call.
            var handler = SettingsChanged;
            if (handler != null) handler(this, new EventArgs());
        }

        public event CommitChangesEventHandler CommitChanges;
        private void InvokeCommitChanges()
        {
            var handler = CommitChanges;
            if (handler != null) handler(this, new EventArgs());
        }

        public event LoadSettingsEventHandler LoadSettings;
        private void InvokeLoadSettings()
        {
            var handler = LoadSettings;
            if (handler != null) handler(this, new EventArgs());
        }

        public event LicenseChangedEventHandler LicenseChanged;
        private void InvokeLicenseChanged(LicenseEventArgs args)
        {
            var handler = LicenseChanged;
            if (handler != null) handler(this, args);
        }

        public event LicenseRegisteredEventHandler LicenseRegistered;
        private void InvokeLicenseRegistered(NewLicenseEventArgs args)
        {
            var handler = LicenseRegistered;
            if (handler != null) handler(this, args);
        }

        public void ControlCommitChanges(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ControlCommitChanges");

            if (Log.IsDebugEnabled) Log.Debug("Saving Settings");
            // Settings are saved before the model is told to commit, so the model's commit handler
            // runs after the save.
            Settings.Default.Save();

            InvokeCommitChanges();
        }

        public void ControlLoadSettings(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ControlLoadSettings");

            InvokeLoadSettings();
        }

        public void ControlLicenseChanged(object sender, LicenseEventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ControlLicenseChanged");

            // A null argument switches to the About tab, and the null is still forwarded to the
            // model afterwards.
            if (args == null)
            {
                tabControlSettings.SelectedItem = tabItemAbout;
            }

            InvokeLicenseChanged(args);
        }

        private void ModelSettingsChanged(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ModelSettingsChanged");
            InvokeSettingsChanged();
        }

        private void ModelLicenseRegistered(object sender, NewLicenseEventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ModelLicenseRegistered");
            InvokeLicenseRegistered(args);
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at a UNC root built from this machine's name; the model's path
            // changes only if the user confirms with OK.
            var fdb = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = @"\\" + Environment.MachineName
            };
            if (fdb.ShowDialog() == DialogResult.OK)
            {
                _model.CustomFolderPath = fdb.SelectedPath;
            }
        }

        /// <summary>
        /// Handles a navigational event by passing the url to the IConsoleServices interface.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            _services.OpenUrl(e.Uri.ToString());
            // Marking the event handled stops further routing, leaving the console services to
            // open the link.
            e.Handled = true;
        }
    }
}
