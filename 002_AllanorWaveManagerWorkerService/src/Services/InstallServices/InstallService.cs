using Allanor.WaveManager.Data.Services.DatabaseManagerServices;

namespace Allanor.WaveManager.WorkerService.Services.InstallServices
{
    /// <summary>
    /// Defines a service in charge of install/uninstall process
    /// </summary>
    public class InstallService
    {
        /// <summary>
        /// The associated client identifier
        /// </summary>
        private readonly string _clientId;

        /// <summary>
        /// Owns the operating system description.
        /// </summary>
        private OperatingSystem os;

        /// <summary>
        /// Owns the operating system platform.
        /// </summary>
        private PlatformID pid;

        /// <summary>
        /// Initializes a new instance of <see cref="InstallService"/>
        /// </summary>
        /// <param name="clientId">The associated client identifier</param>
        public InstallService(string clientId) 
        {
            _clientId = clientId; 
            // The platform is captured once at construction and is used by both Install and
            // Uninstall.
            os = Environment.OSVersion;
            pid = os.Platform;
        }

        /// <summary>
        /// Install associated WaveManager databases
        /// </summary>
        public void Install()
        {
            switch (pid)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                // Unix is accepted alongside the Windows identifiers; only other platform values
                // skip the database work.
                case PlatformID.Unix:
                    Console.WriteLine("Creating/Updating WaveManager databases.");
                    DatabaseManager dbManager = new DatabaseManager(_clientId);
                    dbManager.CreateOrUpdateAllDatabases();
                    break;

                default:
                    // An unsupported platform only prints a message; the caller is not told and in
                    // normal mode start-up continues.
                    Console.WriteLine("ERROR: This platform identifier is invalid. Failed to create WaveManager database.");
                    break;
            }
        }

        /// <summary>
        /// Uninstall associated WaveManager databases
        /// </summary>
        public void Uninstall()
        {
            switch (pid)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Unix:
                    Console.WriteLine("Deleting WaveManager databases.");
                    DatabaseManager dbManager = new DatabaseManager(_clientId);
                    // All databases for this client identifier are removed; other clients'
                    // databases are addressed through their own identifier.
                    dbManager.RemoveAllDatabases();
                    break;

                default:
                    Console.WriteLine("ERROR: This platform identifier is invalid. Failed to delete WaveManager database.");
                    break;
            }
        }
    }
}
