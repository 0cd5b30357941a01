/*
 * Sets the SNMP security level: none (0, the default), authentication only, or encryption with
 * authentication.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESnmpSecurityLevel
{
    [Description("None")]
    None = 0,

    [Description("Authentication")]
    Authentication = 1,

    [Description("Encryption and authentication")]
    EncryptionAuthentication = 2,
}
