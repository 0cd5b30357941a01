/*
 * A network interface's IP address and name, both nullable strings.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Common
{
    public class InterfaceData
    {
        public string? IPAddress { get; set; }

        public string? Name { get; set; }
    }
}
