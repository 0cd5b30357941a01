/*
 * Bandwidth test transports with single-bit values, TCP 1 and UDP 2; no member is 0.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
    public enum EBandwidthTestProtocol
    {
        [Description("TCP")]
        TCP = 0x1 << 0,
        [Description("UDP")]
        UDP = 0x1 << 1
    }
}
