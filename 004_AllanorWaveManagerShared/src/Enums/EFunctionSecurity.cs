/*
 * Lists wireless security modes with display labels, numbered 1 to 7 so that zero matches no
 * member.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum EFunctionSecurity {
        [Description("NO SECURITY")]
        NONE = 1,

        [Description("WEP")]
        WEP = 2,

        [Description("WPA/WPA2-PSK")]
        WPA_WPA2_PSK = 3,

        /// <summary>
        /// The unsuffixed WPA_WPA2 and WPA3 are the EAP modes.
        /// </summary>
        [Description("WPA/WPA2-EAP")]
        WPA_WPA2 = 4,

        [Description("WPA3-PSK")]
        WPA3_PSK = 5,

        [Description("WPA3-EAP")]
        WPA3 = 6,

        [Description("OWE")]
        OWE = 7,
    }
}
