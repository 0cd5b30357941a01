/*
 * Defines the device wireless roles and wireless security modes as enums, each member carrying a
 * Description attribute with its readable label. Only the Undefined role is also marked CsvIgnore.
 */
using System.ComponentModel;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.Enums
{
    /// <summary>
    /// Device wireless role.
    /// </summary>
    public enum EWirelessRole
    {
        /// <summary>
        /// Undefined is the default value 0, which is what an uninitialised EWirelessRole field
        /// holds.
        /// </summary>
        [Description("Undefined")]
        [CsvIgnore]
        Undefined = 0,
        [Description("Client")]
        Client = 1,
        /// <summary>
        /// Role values are set explicitly and leave gaps, such as 3 to 5, so casting an unlisted
        /// integer like 3 compiles but matches no named member.
        /// </summary>
        [Description("Access Point")]
        AccessPoint = 2,
        [Description("Mesh")]
        Mesh = 6,
        [Description("Isolating Access Point")]
        IsolatingAccessPoint = 8,
        [Description("SRCC")]
        SRCC = 10,
        [Description("Access Point VAP")]
        AccessPointVAP = 11,
        [Description("Station")]
        Station = 12,
        [Description("Wds Master")]
        WdsMaster = 13,
        [Description("Work Group Bridge")]
        WorkGroupBridge = 14,
    }

    /// <summary>
    /// After NONE, values are implicit and count up by one: WPA_PSK is 1 and WEP_SHARED_KEY is 13,
    /// so inserting a member mid-list renumbers every later one.
    /// </summary>
    public enum EWirelessSecurityMode
    {
        [Description("NO SECURITY")]
        NONE = 0,
        [Description("WPA PSK")]
        WPA_PSK,
        [Description("WPA2 PSK")]
        WPA2_PSK,
        [Description("WPA3 PSK")]
        WPA3_PSK,
        [Description("MIXED WPA WPA2 PSK")]
        MIXED_WPA_WPA2_PSK,
        [Description("MIXED WPA2 WPA3 PSK")]
        MIXED_WPA2_WPA3_PSK,
        [Description("WPA EAP")]
        WPA_EAP,
        [Description("WPA2 EAP")]
        WPA2_EAP,
        [Description("WPA3 EAP")]
        WPA3_EAP,
        [Description("MIXED WPA2 WPA3 EAP")]
        MIXED_WPA2_WPA3_EAP,
        [Description("WPA3 OWE")]
        WPA3_OWE, //Opportunistic Wireless Encryption (aka Enhanced Open) provides encrypted communication without authentication
        [Description("OSEN")]
        OSEN,
        [Description("WEP OPEN SYSTEM")]
        WEP_OPEN_SYSTEM,
        [Description("WEP SHARED KEY")]
        WEP_SHARED_KEY
    }

}
