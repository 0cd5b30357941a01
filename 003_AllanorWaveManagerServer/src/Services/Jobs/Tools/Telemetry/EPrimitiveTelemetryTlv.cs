/*
 * Type codes for single-value telemetry TLV elements, grouped by blank lines into counters and
 * time, product and protocol, radio capabilities, signal, names, link state, GPS and mesh fields.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry {
    /// <summary>
    /// The values exceed int.MaxValue, so the enum needs uint as its underlying type. Each member's
    /// value is the code itself, so renumbering a member changes which incoming number maps to that
    /// name.
    /// </summary>
    public enum EPrimitiveTelemetryTlv : uint
    {
        Counter = 0xdfc08000,
        Gauge = 0xdfc08001,
        Derive = 0xdfc08002,
        Absolute = 0xdfc08003,
        Instance = 0xdfc08004,
        Time_S = 0xdfc08005,
        /// <summary>
        /// Time_Ms is numbered well apart from Time_S, so codes cannot be assumed contiguous within
        /// a group.
        /// </summary>
        Time_Ms = 0xdfc08055,

        ProductID = 0xdfc08006,
        Protocol_Version = 0xdfc08007,
        Status = 0xdfc0802b,

        HT_Capab = 0xdfc08008,
        HT_Param = 0xdfc08009,
        VHT_Cap = 0xdfc0800a,
        VHT_Chwidth = 0xdfc0800b,
        Frequency = 0xdfc0800c,
        Beacon_Int = 0xdfc0800d,
        Caps = 0xdfc0800e,

        Quality = 0xdfc0800f,
        Noise = 0xdfc08010,
        Signal_Level = 0xdfc08011,

        Est_Throughput = 0xdfc08012,
        SNR = 0xdfc08013,
        Roaming_Status = 0xdfc08014,

        SSID = 0xdfc08015,
        Interface_Name = 0xdfc08016,

        BSSID = 0xdfc08019,
        Wireless_Mode = 0xdfc0801a,
        Channel = 0xdfc0801b,
        Security_Mode = 0xdfc0801c,
        Number_Clients = 0xdfc0801d,
        RSSI_Prct = 0xdfc0801e,
        Connection_State = 0xdfc0801f,
        Signal_dBm = 0xdfc08020,
        Physical_Label = 0xdfc08021,
        Physical_Name = 0xdfc08022,
        MAC_Address = 0xdfc08023,

        Gps_Status = 0xdfc0802c,

        /// <summary>
        /// Numeric order does not follow declaration order here: Longitude and Latitude fall
        /// between Interface_Name and BSSID, and Status and Gps_Status are also out of sequence.
        /// </summary>
        Longitude = 0xdfc08017,
        Latitude = 0xdfc08018,
        Altitude = 0xdfc08028,
        Speed = 0xdfc08029,
        Direction = 0xdfc0802a,
        HorizonalDOP = 0xdfc08024,
        VerticalDOP = 0xdfc08025,
        UsedSatellites = 0xdfc08026,
        VisibleSatellites = 0xdfc08027,

        Metric = 0xdfc0802d,
        Discovery_TimeOut = 0xdfc0802e,
        Discovery_Retries = 0xdfc0802f,
        State_Active = 0xdfc08030,
        State_Resolving = 0xdfc08031,
        State_DNS_Valid = 0xdfc08032,
        State_Fixed = 0xdfc08033,
        State_Resolved = 0xdfc08034,
        WLAN_Index = 0xdfc08035,
        Destination_MAC = 0xdfc08036,
        Next_Hop_MAC = 0xdfc08037,
        Mesh_Physical_Name = 0xdfc08038,
        Mesh_ID = 0xdfc08039,
    }
}
