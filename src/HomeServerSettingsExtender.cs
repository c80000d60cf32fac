/*
 * Adapts the settings tab for the Home Server console. The host reads the tab text, image, control
 * and settings identifier from it, and calls Commit and GetHelp. The constructor builds a
 * SettingsTab and links events both ways. Changes in the tab travel up through TabSettingsChanged,
 * which enables the console's Apply button and re-raises SettingsChanged. A commit travels down as
 * CommitChanges into SettingsTab.TabCommitChanges.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Events;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.Properties;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource
{
    public class HomeServerSettingsExtender : ISettingsTab, IConsoleTab
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly SettingsTab _tab;
        private readonly IConsoleServices _services;

        public HomeServerSettingsExtender(int width, int height,
                                          IConsoleServices services)
        {
            // log4net reads its settings from a .config file in the same folder as this assembly
            // and reconfigures itself whenever that file changes.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\HomeServerConsoleTab.Feedsource.config"));
            _services = services;
            _tab = new SettingsTab(width, height, services);
            _tab.SettingsChanged += TabSettingsChanged;
            CommitChanges += _tab.TabCommitChanges;
        }

        public bool GetHelp()
        {
            // Any failure to open the help file in the application's startup folder is swallowed
            // and reported as false.
            try
            {
                Help.ShowHelp(_tab, Path.Combine(Application.StartupPath, Constants.HelpFileName));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string TabText
        {
            get { return "Feedsource"; }
        }

        public Bitmap TabImage
        {
            get { return Resources.rss_folder_32; }
        }

        public Control TabControl
        {
            get { return _tab; }
        }

        public Guid SettingsGuid
        {
            // A new Guid is built on each read, but always with the same value, so the host sees
            // one stable identifier.
            get { return new Guid("{74495E2E-161B-4AD2-9396-4FC76744C932}"); }
        }


        public bool Commit()
        {
            // CommitChanges handlers run synchronously, so the whole commit chain finishes before
            // false is returned.
            InvokeCommitChanges();
            return false;
        }

        public event SettingsChangedEventHandler SettingsChanged;
        private void InvokeSettingsChanged()
        {
            var evt = SettingsChanged;
            if (evt != null) evt(this, new EventArgs());
        }

        public event CommitChangesEventHandler CommitChanges;
        private void InvokeCommitChanges()
        {
            var evt = CommitChanges;
            if (evt != null) evt(this, new EventArgs());
        }


        private void TabSettingsChanged(object sender, EventArgs args)
        {
            if (Log.IsDebugEnabled) Log.Debug("TabSettingsChanged");
            // Lets the console enable its Apply button as soon as the tab reports an edit.
            _services.EnableSettingsApply();
            InvokeSettingsChanged();
        }
    }
}
