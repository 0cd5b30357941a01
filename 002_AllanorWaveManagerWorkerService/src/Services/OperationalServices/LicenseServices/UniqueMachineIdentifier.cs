using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices
{
    /// <summary>
    /// Identifies the machine the worker runs on, so that a signed license is bound to it. The id
    /// is the SHA-256 of the operating system's machine id (Windows: the cryptography MachineGuid,
    /// Linux: /etc/machine-id), written as upper-case hex; the same machine always gives the same
    /// id.
    /// </summary>
    public static class UniqueMachineIdentifier
    {
        private static readonly string[] MACHINE_ID_PATHS = ["/etc/machine-id", "/var/lib/dbus/machine-id"];

        public static string GetUniqueMachineId()
        {
            string machineId = null;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                machineId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            }
            else
            {
                string path = MACHINE_ID_PATHS.FirstOrDefault(File.Exists);
                if (path != null)
                {
                    machineId = File.ReadAllText(path).Trim();
                }
            }

            if (string.IsNullOrEmpty(machineId))
            {
                throw new InvalidOperationException("Cannot read the machine identifier of this host");
            }

            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineId)));
        }
    }
}
