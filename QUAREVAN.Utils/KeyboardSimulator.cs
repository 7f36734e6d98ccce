using System.Windows.Forms;

namespace QUAREVAN.Utils
{
    public enum StandardShortcut
    {
        Copy
    }

    /// <summary>
    /// Sends keyboard shortcuts to the foreground window.
    /// </summary>
    public static class KeyboardSimulator
    {
        public static void SimulateStandardShortcut(StandardShortcut shortcut)
        {
            if (shortcut == StandardShortcut.Copy)
            {
                SendKeys.SendWait("^c");
            }
        }
    }
}
