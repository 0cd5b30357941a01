/*
 * Picks the SNMP authentication hash; the values start at 3, so the default 0 names none of them.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESnmpAuthenticationAlgorithm
{
    [Description("SHA-256")]
    SHA256 = 3,

    [Description("SHA-384")]
    SHA384 = 4,

    [Description("SHA-512")]
    SHA512 = 5,
}
