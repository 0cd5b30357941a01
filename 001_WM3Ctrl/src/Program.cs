/*
 * Registers the executable to start at the next logon, then shows the main form only when this
 * process wins the named mutex; otherwise it shows a notice and exits.
 */
#nullable disable
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WM3Ctrl
{
    /// <remarks>Contains Program class</remarks>
    internal static class Program
    {
        /// <summary>
        /// Created already owned, so the first instance's zero-timeout wait succeeds, while a later
        /// instance, finding the name taken, fails it.
        /// </summary>
        private static System.Threading.Mutex mutex = new(true, "WaveManagerServiceControllerMutexId");

        /// <remarks>The main entry point for the application.</remarks>
        [STAThread]
        static void Main()
        {
            // Runs before the instance check, so even a rejected launch rewrites the entry.
            AddApplicationToStartup();

            // Check if the application is already running
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmCtrl());
            }
            else
            {
                // The application is already running
                MessageBox.Show("The application is already running.", "WaveManager Service Controller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
        }

        static void AddApplicationToStartup()
        {
            try
            {
                string appPathWithPort = Application.ExecutablePath;
                string appName = "WaveManagerServiceController";

                // Writing under LocalMachine needs administrator rights; a refused open throws and
                // ends in the message box below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true))
                {
                    // Quotes keep a path with spaces whole.
                    key?.SetValue(appName, '"' + appPathWithPort + '"');
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions, e.g., log or display an error message.
                MessageBox.Show("Error adding the application to startup: " + ex.Message);
            }
        }
    }
}
