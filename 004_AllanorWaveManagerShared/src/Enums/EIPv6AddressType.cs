/*
 * Names the three IPv6 address scopes, link-local, unique local and global unicast, numbered 1 to
 * 3.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EIPv6AddressType
{
    [Description("Link Local Address")]
    LLA = 1,

    [Description("Unique Local Address")]
    ULA = 2,

    [Description("Global Unicast Address")]
    GUA = 3,
}
