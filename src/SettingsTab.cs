/*
 * Hosts the WPF settings control inside a WinForms user control and ties it to the license check.
 * The full constructor creates the control and wires events both ways. The control's
 * SettingsChanged and LicenseRegistered come up here, while CommitChanges, LoadSettings and
 * LicenseChanged go down to it. On Load, and after a new license is registered, the license is
 * checked. Each check raises LicenseChanged, and settings are loaded only when the license is
 * valid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using TentacleLicense.Common.Licenses;
using TentacleLicense.Common.Types;
using TentacleLicense.Licenses;
using Microsoft.HomeServer.Extensibility;
using TentacleLicense.Common.Interfaces;
using System.Reflection;
using log4net;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.License;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Events;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource
{
    [LicenseProvider(typeof(TentacleLicenseProvider<SettingsTab>))]
    [Guid("2F098D75-9B86-407A-B4B1-97991E4B0D25")]
    public class SettingsTab : UserControl, INotifyPropertyChanged, ITentacleLicensedControl
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IConsoleServices _services;
        /// <summary>
        /// The WPF control placed in WpfElementHost. It stays null with the parameterless
        /// constructor, which wires no control handlers.
        /// </summary>
        private readonly SettingsTabUserControl _control;

        private IContainer components = null;
        private ElementHost WpfElementHost;
        
        #region ctor

        public SettingsTab()
        {
            InitializeComponent();
        }

        public SettingsTab(int width, int height,
                             IConsoleServices services)
            : this()
        {
            Width = width;
            Height = height;

            _services = services;
            _control = new SettingsTabUserControl(_services);
            _control.SettingsChanged += ControlSettingsChanged;
            _control.LicenseRegistered += ControlLicenseRegistered;
            // A host commit reaches the control only through this subscription: extender Commit,
            // then TabCommitChanges, then ControlCommitChanges.
            CommitChanges += _control.ControlCommitChanges;
            LoadSettings += _control.ControlLoadSettings;
            LicenseChanged += _control.ControlLicenseChanged;

            WpfElementHost.Child = _control;
        }
        #endregion

        private void SettingsTab_Load(object sender, EventArgs e)
        {
            // IsLicenseValid also raises LicenseChanged, so the control learns the license state
            // before LoadSettings fires. When the license is invalid, it learns this without
            // LoadSettings firing.
            if (IsLicenseValid())
            {
                InvokeLoadSettings();
            }
        }

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected void InvokePropertyChanged(String property)
        {
            var evt = PropertyChanged;
            if (evt != null)
                evt(this, new PropertyChangedEventArgs(property));
        }

        public event SettingsChangedEventHandler SettingsChanged;
        private void InvokeSettingsChanged()
        {
            var evt = SettingsChanged;
            if (evt != null)
                evt(this, new EventArgs());
        }

        public event LoadSettingsEventHandler LoadSettings;
        private void InvokeLoadSettings()
        {
            var evt = LoadSettings;
            if (evt != null)
                evt(this, new EventArgs());
        }

        public event CommitChangesEventHandler CommitChanges;
        private void InvokeCommitChanges()
        {
            var evt = CommitChanges;
            if (evt != null)
                evt(this, new EventArgs());
        }

        public event LicenseChangedEventHandler LicenseChanged;
        private void InvokeLicenseChanged()
        {
            var evt = LicenseChanged;
            // Passes null event args to signal that there is no valid license, so handlers must
            // check args for null before reading license details.
            if (evt != null)
                evt(this, null);
        }

        private void InvokeLicenseChanged(TentacleLicenseType type, string user, DateTime expiry)
        {
            var evt = LicenseChanged;
            if (evt != null)
                evt(this, new LicenseEventArgs(type, user, expiry));
        }

        #endregion Events

        #region Public Methods
        public void TabCommitChanges(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("TabCommitChanges");
            InvokeCommitChanges();
        }
        #endregion Public Methods

        #region Control Handlers
        private void ControlSettingsChanged(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("ControlSettingsChanged");
            InvokeSettingsChanged();
        }

        private void ControlLicenseRegistered(object sender, NewLicenseEventArgs args)
        { 
            if (Log.IsDebugEnabled) Log.Debug("ControlLicenseRegistered");
            // A missing username or license text is ignored without raising any event.
            if (args != null && !String.IsNullOrEmpty(args.RegisteredUsername) && !String.IsNullOrEmpty(args.LicenseText))
            {
                // Kept so the previous username can be restored if this block throws. GetUsername
                // falls back to the machine name, so that is what gets written back when none was
                // stored.
                var oldUsername = GetUsername();
                
                try
                {
                    // The username is stored before the license text is applied and checked, so a
                    // failure in either step rolls it back in the catch.
                    SetUsername(args.RegisteredUsername);
                    SetAssemblyLicense(args.LicenseText);
                    if (IsLicenseValid())
                    {
                        InvokeLoadSettings();
                    }
                }

                catch (Exception)
                {
                    // A failure reports an unlicensed state to the control through a
                    // LicenseChanged event with null args, then restores the username.
                    if (Log.IsErrorEnabled) Log.Error("Error changing license");
                    InvokeLicenseChanged();
                    SetUsername(oldUsername);
                }
            }
        }
        #endregion Control Handlers

        #region License
        private void SetAssemblyLicense(string license)
        {
            LicenseHelper.SetAssemblyLicense<SettingsTab>(this, license);        
        }

        public void SetUsername(string username)
        {
            // Registry.SetValue creates the key if it does not exist and writes the username as a
            // string value.
            Registry.SetValue(Constants.RegistryRoot, Constants.Username, username);
        }

        public string GetUsername()
        {
            // GetValue returns the machine name when the value is missing and null when the key is
            // missing. An empty stored value also falls back to the machine name, so the result is
            // never null.
            var obj = Registry.GetValue(Constants.RegistryRoot, Constants.Username, Environment.MachineName);
            if (obj == null || String.IsNullOrEmpty(obj.ToString()))
            {
                obj = Environment.MachineName;
            }

            return obj.ToString();
        }

        /// <summary>
        /// Reads the license for this type and logs it. It then raises LicenseChanged with the
        /// type, user and expiry when a license is found, or with null args when not. The result is
        /// true only when a license file was returned.
        /// </summary>
        public bool IsLicenseValid()
        {
            TentacleLicenseFile license;
            if (IsLicenseValid(out license))
            {
                if (Log.IsDebugEnabled) Log.DebugFormat("{0} license granted to {1}", license.LicenseType, license.LicenseUserName);
                // The expiry is logged only for non-Full licenses, though it is always passed on
                // in the event.
                if (license.LicenseType != TentacleLicenseType.Full && Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Expires {0}", license.LicenseExpiryDate);
                }

                InvokeLicenseChanged(license.LicenseType, license.LicenseUserName, license.LicenseExpiryDate);
                return true;
            }

            if (Log.IsErrorEnabled) Log.Error("License not valid");
            InvokeLicenseChanged();
            return false;
        }

        private bool IsLicenseValid(out TentacleLicenseFile license)
        {
            // A non-null license file is the only test of validity here.
            license = LicenseHelper.GetLicenseFile(GetType(), this);
            return license != null;
        }
        #endregion License

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the ElementHost to fill a control fixed at 390 by 408 pixels, with equal minimum
        /// and maximum size. It also hooks Load so that the license check runs when the control
        /// loads.
        /// </summary>
        private void InitializeComponent()
        {
            WpfElementHost = new ElementHost();
            SuspendLayout();
            // 
            // WpfElementHost
            // 
            WpfElementHost.Dock = DockStyle.Fill;
            WpfElementHost.Location = new Point(0, 0);
            WpfElementHost.Name = "WpfElementHost";
            WpfElementHost.Size = new Size(390, 408);
            WpfElementHost.TabIndex = 0;
            WpfElementHost.Text = "elementHost1";
            WpfElementHost.Child = null;
            // 
            // SettingsTab
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(WpfElementHost);
            MaximumSize = new Size(390, 408);
            MinimumSize = new Size(390, 408);
            Name = "SettingsTab";
            Size = new Size(390, 408);
            Load += SettingsTab_Load;
            ResumeLayout(false);
        }
        #endregion
    }
}
