using System;
using System.Windows.Forms;

namespace BingDownloader
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, otherwise it throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until MainForm closes.
            Application.Run(new MainForm());
        }
    }
}
