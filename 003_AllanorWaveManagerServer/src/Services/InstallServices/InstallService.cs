/*
 * Creates or updates, or deletes, the application database through DatabaseService, depending on
 * the platform ID read at construction. Windows IDs and Unix run the database step. Any other ID
 * only prints an error.
 */
using System;
using Microsoft.Extensions.Configuration;
using Allanor.WaveManager.Server.Models;
using Microsoft.EntityFrameworkCore;
using Allanor.WaveManager.Server.Services.DatabaseServices;

namespace Allanor.WaveManager.Server.Services.InstallServices
{
    public class InstallService
    {
        private OperatingSystem os;
        private PlatformID pid;

        /// <summary>
        /// The platform is read once here and reused by both Install and Uninstall.
        /// </summary>
        public InstallService()
        {
            os = Environment.OSVersion;
            pid = os.Platform;
        }

        public void Install()
        {
            switch (pid)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Unix:
                    Console.WriteLine("Creating/Updating WaveManager database.");
                    // A new DatabaseService is built for each call.
                    DatabaseService service = new DatabaseService();
                    service.CreateOrUpdateDb();
                    break;
                default:
                    Console.WriteLine("ERROR: This platform identifier is invalid. Failed to create WaveManager database.");
                    break;
            }
        }

        public void Uninstall()
        {
            switch (pid)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Unix:
                    Console.WriteLine("Deleting WaveManager database.");
                    DatabaseService service = new DatabaseService();
                    service.RemoveDb();
                    break;
                // Other PlatformID values, such as MacOSX, Xbox or Other, leave the database
                // untouched.
                default:
                    Console.WriteLine("ERROR: This platform identifier is invalid. Failed to delete WaveManager database.");
                    break;
            }
        }

    }
}
