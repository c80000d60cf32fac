// Stand-in for the home server console's SDK: the interfaces through which the console and a
// settings tab talk to each other.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Extensibility
{
    /// <summary>
    /// What the console offers a tab.
    /// </summary>
    public interface IConsoleServices
    {
        void OpenUrl(string url);

        void EnableSettingsApply();
    }

    /// <summary>
    /// What the console calls on a settings tab.
    /// </summary>
    public interface ISettingsTab
    {
        string TabText { get; }

        Bitmap TabImage { get; }

        Control TabControl { get; }

        bool GetHelp();

        bool Commit();
    }

    /// <summary>
    /// Marks a console tab; the stand-in console calls nothing through it.
    /// </summary>
    public interface IConsoleTab
    {
    }
}
