/*
 * Declares the delegate types for the tab's settings and licence events; settings events carry
 * plain EventArgs, licence events carry their own argument types.
 */
using System;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Events
{
    public delegate void SettingsChangedEventHandler(object sender, EventArgs args);

    public delegate void CommitChangesEventHandler(object sender, EventArgs args);

    public delegate void LoadSettingsEventHandler(object sender, EventArgs args);

    public delegate void LicenseChangedEventHandler(object sender, LicenseEventArgs args);

    /// <summary>
    /// Its args give the registered user name and licence text.
    /// </summary>
    public delegate void LicenseRegisteredEventHandler(object sender, NewLicenseEventArgs args);
}
