using System.Drawing;
using System.Resources;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static Bitmap rss_folder_32
        {
            get { return (Bitmap)ResourceManager.GetObject("rss_folder_32"); }
        }
    }
}
