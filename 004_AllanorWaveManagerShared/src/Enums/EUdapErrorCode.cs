using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Error code a product puts in the error argument of its UDAP reply to an IP address change; 0
/// means the change was accepted.
/// </summary>
public enum EUdapErrorCode
{
    [Description("Access denied")]
    AccessDenied = 1,

    [Description("Anonymous access denied")]
    AnonymousAccessDenied = 2,
}
