/*
 * Holds the registry key and value name that store the username, plus the help file name.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource
{
    public class Constants
    {
        public const string RegistryRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\JalraNo\Feedsource";
        public const string Username = "Username";
        
        public static string HelpFileName = "JalraNo.Feedsource.chm";
        
    }
}
