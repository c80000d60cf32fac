// Stand-in for the home server console: it loads the settings tab as the console does, shows it
// on a tab page with Apply and Help buttons, and does nothing more.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.Feedsource;

namespace HomeServerConsole
{
    public class ConsoleWindow : Form, IConsoleServices
    {
        private readonly Button _apply = new Button { Text = "Apply", Enabled = false, Dock = DockStyle.Right };
        private readonly Button _help = new Button { Text = "Help", Dock = DockStyle.Left };

        public ConsoleWindow()
        {
            Text = "Home Server Console";
            Console.WriteLine("Creating the settings tab");
            var settings = new HomeServerSettingsExtender(390, 408, this);
            Console.WriteLine("Settings tab created: " + settings.TabText);

            var images = new ImageList { ImageSize = new Size(32, 32) };
            images.Images.Add(settings.TabImage);
            var page = new TabPage(settings.TabText) { ImageIndex = 0 };
            page.Controls.Add(settings.TabControl);
            var tabs = new TabControl { Dock = DockStyle.Fill, ImageList = images };
            tabs.TabPages.Add(page);

            _apply.Click += (sender, args) =>
            {
                settings.Commit();
                _apply.Enabled = false;
            };
            _help.Click += (sender, args) => settings.GetHelp();
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(_apply);
            buttons.Controls.Add(_help);
            Controls.Add(tabs);
            Controls.Add(buttons);
            ClientSize = new Size(420, 500);
        }

        public void OpenUrl(string url)
        {
            Process.Start(url);
        }

        public void EnableSettingsApply()
        {
            _apply.Enabled = true;
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ConsoleWindow());
        }
    }
}
