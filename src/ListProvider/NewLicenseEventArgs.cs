using System;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider
{
    /// <summary>
    /// Carries the user name and licence text sent with LicenseRegistered.
    /// </summary>
    public class NewLicenseEventArgs : EventArgs
    {
        public string RegisteredUsername { get; set; }

        public string LicenseText { get; set; }

        public NewLicenseEventArgs(string registeredUsername, string licenseText)
        {
            RegisteredUsername = registeredUsername;
            LicenseText = licenseText;
        }
    }
}
