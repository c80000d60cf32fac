using System.Configuration;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.Properties
{
    /// <summary>
    /// The tab's application settings; it has none yet, but Apply saves them.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }
    }
}
