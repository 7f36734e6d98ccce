/*
 * The entry point sets WinForms visual styles and text rendering, then runs frmMain on an STA
 * thread until that form closes.
 */
using System;
using System.Windows.Forms;

namespace QUAREVAN.Monitor
{
    static class Program
    {
        /// <summary>
        /// Runs the launcher's tray form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
