/*
 * Lists SNMP security levels: none, authentication only, or authentication with encryption,
 * numbered 0 to 2.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum ESnmpSecurity {
        [Description("None")]
        None = 0x00,

        [Description("Authentication")]
        Auth,

        [Description("Encryption and authentication")]
        AuthPrivacy
    }
}
