/*
 * Bandwidth test roles with single-bit values, Server 1 and Client 2, and no Flags attribute.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
    public enum EBandwidthTestMode
    {
        [Description("Server")]
        Server = 0x1 << 0,
        [Description("Client")]
        Client = 0x1 << 1
    }
}
