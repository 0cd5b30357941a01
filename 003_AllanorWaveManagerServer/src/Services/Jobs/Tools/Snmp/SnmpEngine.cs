/*
 * Wraps SnmpSharpNet to read, write and walk SNMP variables on one managed device, to move
 * configuration data to and from it in chunks, and to listen for traps. Each request method picks
 * its code path from Version (1, 2 or 3) and builds a fresh UdpTarget or SimpleSnmp for the call.
 * Replies go into the shared Result property, and failures go into the shared Error object. The
 * table readers call the get-next and multi-get methods one after another, so Result is
 * overwritten between steps. Upload and Download drive an exchange through the transfer OIDs:
 * session, size, action, type, hash, then packet and chunk.
 */
using Allanor.WaveManager.Shared;
using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    /// <summary>
    /// Instances hold shared, unlocked state. Result, Error, _hostaddress and the trap socket
    /// fields are used by many methods, and each call may replace Result or set Error. Error.Status
    /// is set to true by failures and is set back to false only in RequestCallBack. Callers should
    /// therefore rely on each method's bool or null return rather than on Error.Status alone. Table
    /// readers return their data through ref parameters, and transfers report progress through the
    /// events declared at the end of the class.
    /// </summary>
    public class SnmpEngine
    {
        // OID for WMA
        #region OID
        // OID for System
        public const string OID_SYSDESCR = "1.3.6.1.2.1.1.1.0";
        /// <summary>
        /// These are standard system-group scalars. Like every OID here that ends in .0, they name
        /// a single-valued instance, so they can be passed directly to GetSnmp or SetSnmp without
        /// walking anything.
        /// </summary>
        public const string OID_SYSUPTIME = "1.3.6.1.2.1.1.3.0";
        public const string OID_SYSLOCATION = "1.3.6.1.2.1.1.6.0";


        /// <summary>
        /// These three read the standard interfaces table. Column 6 holds an interface's physical
        /// address and column 3 its type, and the last identifier is the interface index: 2 for the
        /// entry named Ethernet and 1 for the one named Serial.
        /// </summary>
        public const string OID_MAC_ADDRESS = "1.3.6.1.2.1.2.2.1.6.2"; // Ethernet
        public const string OID_MAC_ADDRESS_S = "1.3.6.1.2.1.2.2.1.6.1"; // Serial
        public const string OID_MAC_TYPE = "1.3.6.1.2.1.2.2.1.3.1";

        /// <summary>
        /// Scalar identifiers read with a single GetSnmp call. Their trailing .0 is the SNMP
        /// instance suffix for objects that have one value, unlike the table roots further down,
        /// which have no .0 and are walked or expanded by the table readers.
        /// </summary>
        public const string OID_INTERNAL_SERIAL = "1.3.6.1.4.1.28097.12.0";
        public const string OID_PRODUCT_CODE = "1.3.6.1.4.1.28097.3.0";


        // OID for Status
        // WIFI & WIFI BRIDGE
        public const string OID_WIFI_Ssid = "1.3.6.1.4.1.28097.7.2.1.2";
        public const string OID_WIFI_BRIDGE_Rssi = "1.3.6.1.4.1.28097.1.1.2.5.0";
        public const string OID_WLAN_TABLE_NPEERS = "1.3.6.1.4.1.28097.7.2.1.11";

        // OID for Configuration
        // WIFI
        public const string OID_WIFI_MODE = "1.3.6.1.4.1.28097.1.1.1.2.0";
        public const string OID_WIFI_802 = "1.3.6.1.4.1.28097.1.1.1.4.0";
        public const string OID_WIFI_TXPOWER = "1.3.6.1.4.1.28097.1.1.1.7.0";
        public const string OID_WPA_VERSION = "1.3.6.1.4.1.28097.1.1.1.9.3.4.0";
        public const string OID_WIFI_REGION = "1.3.6.1.4.1.28097.1.1.1.8.0";
        public const string OID_WIFI_ANTENNA = "1.3.6.1.4.1.28097.1.1.1.10.0";
        public const string OID_WIFI_TXRATE = "1.3.6.1.4.1.28097.1.1.1.11.0";
        public const string OID_WPA_CIPHER = "1.3.6.1.4.1.28097.1.1.1.9.3.5.0";
        public const string OID_WPA_RADIUS_MAC = "1.3.6.1.4.1.28097.1.1.1.9.3.2.5.0";
        public const string OID_WEP_KEYLEN = "1.3.6.1.4.1.28097.1.1.1.9.2.1.0";

        // OID for Station and Access Point
        // WLAN Table - Station and Access Point
        public const string OID_WLAN_TABLE = "1.3.6.1.4.1.28097.7.2.1";
        /// <summary>
        /// Each of these is one column under OID_WLAN_TABLE. Appending an instance suffix to a
        /// column OID addresses one cell, which is the same way the quick-table methods build their
        /// request OIDs from a root, a number and an index value.
        /// </summary>
        public const string OID_WLAN_TABLE_Ssid = "1.3.6.1.4.1.28097.7.2.1.2";
        public const string OID_WLAN_TABLE_ROLE = "1.3.6.1.4.1.28097.7.2.1.3";
        public const string OID_WLAN_TABLE_BAND = "1.3.6.1.4.1.28097.7.2.1.4";
        public const string OID_WLAN_TABLE_CHANNEL = "1.3.6.1.4.1.28097.7.2.1.5";
        public const string OID_WLAN_TABLE_FREQ = "1.3.6.1.4.1.28097.7.2.1.6";
        public const string OID_WLAN_TABLE_ENABLE = "1.3.6.1.4.1.28097.7.2.1.7";
        public const string OID_WLAN_TABLE_PHYINDEX = "1.3.6.1.4.1.28097.7.2.1.8";
        public const string OID_WLAN_TABLE_SECURITY = "1.3.6.1.4.1.28097.7.2.1.9";
        public const string OID_WLAN_TABLE_WPA = "1.3.6.1.4.1.28097.7.2.1.10";
        public const string OID_WLAN_TABLE_QUALITY = "1.3.6.1.4.1.28097.7.2.1.12";
        public const string OID_WLAN_TABLE_BSsid = "1.3.6.1.4.1.28097.7.2.1.13";
        public const string OID_WLAN_TABLE_STATE = "1.3.6.1.4.1.28097.7.2.1.14";
        public const string OID_WLAN_TABLE_BEACON_SIGNAL = "1.3.6.1.4.1.28097.7.2.1.16";

        // RADIO Table - Station and Access Point
        public const string OID_RADIO_TABLE_INDEX = "1.3.6.1.4.1.28097.7.3.1.1";
        public const string OID_RADIO_TABLE_NAME = "1.3.6.1.4.1.28097.7.3.1.2";
        public const string OID_RADIO_TABLE_ENABLE = "1.3.6.1.4.1.28097.7.3.1.3";
        public const string OID_WPA_PSK = "1.3.6.1.4.1.28097.1.1.1.9.3.1.1.0";

        public const string OID_INTERFACE_TABLE = "1.3.6.1.2.1.2.2.1";
        /// <summary>
        /// Table roots in this class sit next to an integer named CPT_..._TAILLE. The root is the
        /// kind of value that GetTable, GetAllTable and the other table readers take as their OID
        /// argument, and the integer is stored beside it unchanged.
        /// </summary>
        public const int CPT_INTERFACE_TABLE_TAILLE = 8;

        //*******************************
        //*****    COMMON
        //*******************************

        // AP & STA
        // LAN Configuration
        public const string OID_LAN_IPADDRMODE = "1.3.6.1.4.1.28097.1.5.1.0";
        public const string OID_LAN_IPADDR = "1.3.6.1.4.1.28097.1.5.2.0";
        public const string OID_LAN_SUBNETMASK = "1.3.6.1.4.1.28097.1.5.3.0";
        public const string OID_LAN_GATEWAY = "1.3.6.1.4.1.28097.1.5.4.0";

        // TSR
        public const string OID_N_UNIQUE_ID = "1.3.6.1.4.1.28097.2.1.0";
        public const string OID_N_INTERNAL_SERIAL = "1.3.6.1.4.1.28097.2.2.0";

        // TSR LAN Configuration
        public const string OID_N_ADDR_MODE = "1.3.6.1.4.1.28097.8.1.1.1.3.3.108.97.110";
        public const string OID_N_IP_ADDRESS = "1.3.6.1.4.1.28097.8.1.1.1.4.3.108.97.110";
        public const string OID_N_SUBNET_MASK = "1.3.6.1.4.1.28097.8.1.1.1.5.3.108.97.110";
        public const string OID_N_GATEWAY = "1.3.6.1.4.1.28097.8.1.1.1.9.3.108.97.110";
        public const string OID_N_MAC_ADDRESS = "1.3.6.1.4.1.28097.2.1.0";


        // AP & 2
        // Status
        // LAN
        public const string OID_STATUS_IFWLAN_TABLE = "1.3.6.1.4.1.28097.7.2.1";
        public const int CPT_STATUS_IFWLAN_TABLE_TAILLE = 21;

        // PHY Wifi
        public const string OID_STATUS_PHY_WIFI_TABLE = "1.3.6.1.4.1.28097.7.3.1";
        public const int CPT_STATUS_PHY_WIFI_TABLE_TAILLE = 8;
        // PHY LAN
        public const string OID_STATUS_PHY_LAN_TABLE = "1.3.6.1.4.1.28097.7.10.1";
        public const int CPT_STATUS_PHY_LAN_TABLE_TAILLE = 4;
        // PHY CELLULAR
        public const string OID_STATUS_PHY_CELL_TABLE = "1.3.6.1.4.1.28097.7.12.1";
        public const int CPT_STATUS_PHY_CELL_TABLE_TAILLE = 20;

        // NETWORK
        public const string OID_CONFIG_IP_SUBNET_TABLE = "1.3.6.1.4.1.28097.8.1.1.1.1";
        public const int CPT_CONFIG_IP_SUBNET_TABLE_TAILLE = 11;

        // ASSOCIATION
        public const string OID_ASSOCIATION_TABLE = "1.3.6.1.4.1.28097.7.9.1";
        public const int CPT_ASSOCIATION_TABLE_TAILLE = 8;

        // Voisin
        public const string OID_VOISIN_TABLE = "1.3.6.1.4.1.28097.7.11.1";
        public const int CPT_VOISIN_TABLE_TAILLE = 14;



        // OID for Status
        // NETWORK
        public const string OID_STATUS_IP_SUBNET_TABLE = "1.3.6.1.4.1.28097.7.1.1";
        public const int CPT_STATUS_IP_SUBNET_TABLE_TAILLE = 10;

        // OID for Configuration
        // WIFI AP
        public const string OID_CONFIG_AP_TABLE = "1.3.6.1.4.1.28097.8.3.4.1";
        public const int CPT_CONFIG_AP_TABLE_TAILLE = 18;

        // WIFI STA
        public const string OID_CONFIG_STA_TABLE = "1.3.6.1.4.1.28097.8.3.3.1";
        public const int CPT_CONFIG_STA_TABLE_TAILLE = 22;

        // WIFI MESH
        public const string OID_CONFIG_MESH_TABLE = "1.3.6.1.4.1.28097.8.3.5.1";
        public const int CPT_CONFIG_MESH_TABLE_TAILLE = 15;

        // PHY WIFI
        public const string OID_CONFIG_PHY_WIFI_TABLE = "1.3.6.1.4.1.28097.8.2.1.1";
        public const int CPT_CONFIG_PHY_WIFI_TABLE = 8;

        // TRACKING / LOG MANAGEMENT
        public const string OID_CONFIG_HASH = "1.3.6.1.4.1.28097.1.2.7.0";
        public const string OID_TRACKING = "1.3.6.1.4.1.28097.1.2.9.0";

        //AP/STATION Scan
        public const string OID_WIFI_SCAN_START = "1.3.6.1.4.1.28097.7.5.0";
        public const string OID_WIFI_SCAN_STATUS = "1.3.6.1.4.1.28097.7.6.0";
        public const string OID_WIFI_SCAN_TABLE = "1.3.6.1.4.1.28097.7.4.1";
        public const int CPT_WIFI_SCAN_TABLE = 8;
        public const int CPT_WIFI_SCAN_TABLE_V4_10 = 9;


        //Test Collectd: 
        public const string OID_COLLECTD_ENABLE = "1.3.6.1.4.1.28097.10.9.1.0";
        public const string OID_COLLECTD_SAMPLING_INTERVAL = "1.3.6.1.4.1.28097.10.9.2.0";
        public const string OID_COLLECTD_GPS_ENABLE = "1.3.6.1.4.1.28097.10.9.3.1.0";
        public const string OID_COLLECTD_GPS_SERVER_ADDR = "1.3.6.1.4.1.28097.10.9.3.2.0";
        public const string OID_COLLECTD_GPS_SERVER_PORT = "1.3.6.1.4.1.28097.10.9.3.3.0";
        public const string OID_COLLECTD_GPS_CONN_TIME_OUT = "1.3.6.1.4.1.28097.10.9.3.4.0";
        public const string OID_COLLECTD_GPS_REQUEST_INTERVAL = "1.3.6.1.4.1.28097.10.9.3.5.0";
        public const string OID_COLLECTD_ENABLE_WIRELESS_SCAN = "1.3.6.1.4.1.28097.10.9.4.1.0";
        public const string OID_COLLECTD_ENABLE_WIRELESS_DATA_COLLECTION = "1.3.6.1.4.1.28097.10.9.5.1.0";

        public const string OID_TELEMETRY_ENABLE = "1.3.6.1.4.1.28097.10.9.6.1.0";
        public const string OID_TELEMETRY_SERVER_PORT = "1.3.6.1.4.1.28097.10.9.6.2.0";
        public const string OID_TELEMETRY_TRANSFER_INTERVAL = "1.3.6.1.4.1.28097.10.9.6.3.0";
        public const string OID_TELEMETRY_MAX_BUFFER_SIZE = "1.3.6.1.4.1.28097.10.9.6.4.0";

        //*******************************
        //*****    COMMON
        //*******************************
        public const string OID_G_UNIQUE_ID_ETHERNET = "1.3.6.1.2.1.2.2.1.6.2";         // Unique ID Ethernet
        public const string OID_G_UNIQUE_ID_SERIE = "1.3.6.1.2.1.2.2.1.6.1";            // Unique ID serie


        //*******************************
        //*****    STATION & AP
        //*******************************
        // WIFI
        public const string OID_G_WIFI_Ssid = "1.3.6.1.4.1.28097.1.1.1.1";
        public const string OID_G_WIFI_MODE = "1.3.6.1.4.1.28097.1.1.1.2";
        public const string OID_G_WIFI_CANAL = "1.3.6.1.4.1.28097.1.1.1.3";
        public const string OID_G_WIFI_BAND = "1.3.6.1.4.1.28097.1.1.1.4";
        public const string OID_G_WIFI_SUPERAG = "1.3.6.1.4.1.28097.1.1.1.5";
        public const string OID_G_WIFI_ENABLE = "1.3.6.1.4.1.28097.1.1.1.6";
        public const string OID_G_WIFI_SECURITY = "1.3.6.1.4.1.28097.1.1.1.9.1";
        public const string OID_G_WIFI_BSsid = "1.3.6.1.4.1.28097.1.1.2.2";
        public const string OID_G_WIFI_WLAN_STATE = "1.3.6.1.4.1.28097.1.1.2.1";
        public const string OID_G_WIFI_SIGNAL_DBM = "1.3.6.1.4.1.28097.1.1.2.4";
        public const string OID_G_WIFI_SIGNAL_POURCENT = "1.3.6.1.4.1.28097.1.1.2.5";
        public const string OID_G_WIFI_WIRELESS_MODE = "1.3.6.1.4.1.28097.1.1.2.7";
        public const string OID_G_WIFI_CLIENT_COUNT = "1.3.6.1.4.1.28097.1.1.3.3";
        public const string OID_G_ASSOCIATION_TABLE = "1.3.6.1.4.1.28097.1.1.3.1.1";
        public const int CPT_G_ASSOCIATION_TABLE_TAILLE = 4;

        // IP
        public const string OID_G_ADDR_MODE = "1.3.6.1.4.1.28097.1.5.1.0";
        public const string OID_G_IP_ADDRESS = "1.3.6.1.4.1.28097.1.5.2.0";
        public const string OID_G_SUBNET_MASK = "1.3.6.1.4.1.28097.1.5.3.0";
        public const string OID_G_GATEWAY = "1.3.6.1.4.1.28097.1.5.4.0";

        // SECURITY
        public const string OID_G_WIFI_SECURITY_MODE = "1.3.6.1.4.1.28097.1.1.1.9.1.0";
        public const string OID_G_WIFI_SECURITY_TYPEWPA = "1.3.6.1.4.1.28097.1.1.1.9.3.4.0";
        public const string OID_G_WIFI_SECURITY_WPAKEY = "1.3.6.1.4.1.28097.1.1.1.9.3.1.1.0";



        //*******************************
        //*****    GLOBAL
        //*******************************    
        // ADMINISTRATION
        public const string OID_ADMIN_SAVE = "1.3.6.1.4.1.28097.1.2.5.0";
        /// <summary>
        /// SaveConfig, ApplyConfig and SaveAndApplyConfig write the integer members of CONFIG_SAVE,
        /// CONFIG_APPLY and CONFIG_RESET to these three OIDs as Integer32 values through SetSnmp.
        /// </summary>
        public const string OID_ADMIN_APPLY = "1.3.6.1.4.1.28097.1.2.6.0";
        public const string OID_ADMIN_RESET = "1.3.6.1.4.1.28097.1.2.1.0";
        /// <summary>
        /// Upload and Download use this group in a fixed order. They read SESSION to check that a
        /// session exists and read SIZE for the block length, then write ACTION and TYPE. Next they
        /// write or read HASH. Finally they loop: Upload polls RESULT, then writes PACKET and
        /// CHUNCK, while Download reads PACKET and CHUNCK until the packet read fails.
        /// </summary>
        public const string OID_TRANSFERT_ACTION = "1.3.6.1.4.1.28097.1.2.8.1.0";
        public const string OID_TRANSFERT_TYPE = "1.3.6.1.4.1.28097.1.2.8.2.0";
        public const string OID_TRANSFERT_SIZE = "1.3.6.1.4.1.28097.1.2.8.3.0";
        public const string OID_TRANSFERT_PACKET = "1.3.6.1.4.1.28097.1.2.8.4.0";
        public const string OID_TRANSFERT_HASH = "1.3.6.1.4.1.28097.1.2.8.5.0";
        public const string OID_TRANSFERT_CHUNCK = "1.3.6.1.4.1.28097.1.2.8.6.0";
        public const string OID_TRANSFERT_RESULT = "1.3.6.1.4.1.28097.1.2.8.7.0";
        public const string OID_TRANSFERT_SESSION = "1.3.6.1.4.1.28097.1.2.8.8.0";

        // GNSS
        public const string OID_GNSS_POSITIONVALID = "1.3.6.1.4.1.28097.9.8.1.1.0";
        public const string OID_GNSS_FIXDATE = "1.3.6.1.4.1.28097.9.8.1.2.0";
        public const string OID_GNSS_FIXTIME = "1.3.6.1.4.1.28097.9.8.1.3.0";
        public const string OID_GNSS_LATITUDE = "1.3.6.1.4.1.28097.9.8.1.4.0";
        public const string OID_GNSS_LONGITUDE = "1.3.6.1.4.1.28097.9.8.1.5.0";
        public const string OID_GNSS_ALTITUDE = "1.3.6.1.4.1.28097.9.8.1.6.0";
        public const string OID_GNSS_SPEED = "1.3.6.1.4.1.28097.9.8.1.7.0";
        public const string OID_GNSS_COURSEDEGREES = "1.3.6.1.4.1.28097.9.8.1.8.0";
        public const string OID_GNSS_DIMENSION = "1.3.6.1.4.1.28097.9.8.1.9.0";
        public const string OID_GNSS_ALL = "1.3.6.1.4.1.28097.9.8.1.10.0";

        //HTTPS/HTTP
        public const string OID_CONFIG_HTTP_SERVER = ".1.3.6.1.4.1.28097.10.1.1.0";
        public const string OID_CONFIG_HTTP_SERVERPORT = ".1.3.6.1.4.1.28097.10.1.2.0";
        public const string OID_CONFIG_HTTPS_SERVER = ".1.3.6.1.4.1.28097.10.1.3.0";
        public const string OID_CONFIG_HTTPS_SERVERPORT = ".1.3.6.1.4.1.28097.10.1.4.0";
        public const string OID_CONFIG_HTTPS_CERTIFICATE = ".1.3.6.1.4.1.28097.10.1.5.0";
        #endregion


        /// <summary>
        /// Written to OID_TRANSFERT_ACTION as an Integer32. Upload sends Upload to push data from
        /// this server to the device, and Download sends Download before reading chunks back.
        /// </summary>
        public enum TRANSFERT_ACTION
        {
            Upload = 1,
            Download = 2
        }

        /// <summary>
        /// Written to OID_TRANSFERT_TYPE as an Integer32. Both Upload overloads and Download in
        /// this class send Config.
        /// </summary>
        public enum TRANSFERT_TYPE
        {
            Config = 1,
            Firmware = 2
        }

        public enum WLAN_MODE
        {
            Station = 1,
            AccessPoint = 2
        }

        public enum WLAN_BAND
        {
            b_only = 1,
            g_only = 2,
            mixed_b_g = 3,
            a_only = 4,
            n_g = 10,
            n_bg = 11,
            n_a = 12
        }

        public enum WLAN_ENABLE
        {
            disable = 1,
            enable = 2
        }

        /// <summary>
        /// Integer codes for OID_ADMIN_SAVE. SaveConfig and SaveAndApplyConfig write Save, which is
        /// 1.
        /// </summary>
        public enum CONFIG_SAVE
        {
            Save = 1,
            SaveRequired = 2,
            SaveNotRequired = 3
        }

        /// <summary>
        /// Integer codes for OID_ADMIN_APPLY. ApplyConfig and SaveAndApplyConfig write Enable,
        /// which is 2.
        /// </summary>
        public enum CONFIG_APPLY
        {
            Disable = 1,
            Enable = 2
        }

        /// <summary>
        /// Written to OID_ADMIN_RESET only when the range argument of ApplyConfig or
        /// SaveAndApplyConfig is exactly "g".
        /// </summary>
        public enum CONFIG_RESET
        {
            Reset = 1
        }

        /// <summary>
        /// Host read by GetAllExtCptCol, which takes no host parameter. GetAllQuickTable,
        /// GetAllOidTable and GetAllAssocTable assign it before calling that helper, so any new
        /// caller of the helper must set it first or the walk goes to whichever host was stored
        /// last.
        /// </summary>
        private string _hostaddress;
        /// <summary>
        /// Null when no trap receiver is running. InitializeReceiver creates and binds it, and
        /// StopReceiver closes it and sets it to null. ReceiveCallback treats a null value as the
        /// signal to stop parsing and to stop re-registering the asynchronous receive.
        /// </summary>
        private System.Net.Sockets.Socket _socket;													// Socket of SnmpTrapReceiver

        /// <summary>
        /// Receive buffer, reallocated by each RegisterReceiveOperation. ReceiveCallback decodes
        /// only its first inlen bytes, so it depends on just one receive being pending on this
        /// buffer at a time.
        /// </summary>
        private byte[] _inbuffer;
        /// <summary>
        /// Sender endpoint, overwritten by EndReceiveFrom. ReceiveCallback uses it in the header
        /// text of each trap message and as the destination of an INFORM response.
        /// </summary>
        private EndPoint _peerIP;
        /// <summary>
        /// Closed by RequestCallBack when not null, and read by HostAddress. The locals named
        /// _target inside the version 3 branches of GetSnmp, GetMultipleSnmp and GetNextSnmp are
        /// separate variables and do not assign this field.
        /// </summary>
        private UdpTarget _target;



        /// <summary>
        /// Selects the protocol branch: 1, 2 or 3. Any other value matches no case. GetSnmp,
        /// GetNextSnmp and SetSnmp then return false, and GetMultipleSnmp returns null, without
        /// sending a request or touching Error. Because the default is 0, it must be set before any
        /// request.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Copied, together with Retry, onto each version 1 and 2 UdpTarget in GetSnmp,
        /// GetMultipleSnmp and GetNextSnmp, and onto the SimpleSnmp sessions in GetQuickTable,
        /// GetOidTable and GetAssocTable. The unit is whatever those library properties expect.
        /// </summary>
        public int Timeout { get; set; }             // Fixe le TimeOut de la session Snmp

        public int Retry { get; set; }

        /// <summary>
        /// Version 3 security level. 0 applies noAuthNoPriv with SecurityName. 1 applies authNoPriv
        /// with AuthenticationType and Authenticationvalue. 2 applies authPriv, which also uses
        /// PrivacyType and Privacyvalue. Any other value leaves the parameters as engine discovery
        /// filled them.
        /// </summary>
        public int AuthPrivMode { get; set; }

        public String SecurityName { get; set; }

        public String Authenticationvalue { get; set; }

        /// <summary>
        /// Cast directly to the library's AuthenticationDigests enum; PrivacyType is cast the same
        /// way to PrivacyProtocols. A C# enum cast does not check range, so the integer must
        /// already be one of that enum's values.
        /// </summary>
        public int AuthenticationType { get; set; }

        public String Privacyvalue { get; set; }

        public int PrivacyType { get; set; }

        public string Comunity { get; set; } = "";

        /// <summary>
        /// Community for every version 1 and 2 get, get-next and bulk walk, and for every
        /// SimpleSnmp session. Comunity_Write is read only in the version 2 branch of SetSnmp, so
        /// an agent with separate read and write communities needs both set.
        /// </summary>
        public string Comunity_Read { get; set; } = "";

        public string Comunity_Write { get; set; } = "";

        /// <summary>
        /// Reads the Address of the _target field, so it throws a NullReferenceException while that
        /// field is null.
        /// </summary>
        public string HostAddress
        {
            get
            {
                return _target.Address.ToString();
            }
        }

        /// <summary>
        /// Default chunk length for transfers. Upload and Download copy it into a local of the same
        /// name and replace that local with the size the device reports, so a transfer leaves this
        /// property unchanged.
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// Bindings from the last successful GetSnmp, GetNextSnmp or RequestCallBack, and also from
        /// GetAllQuickTable, which assigns its multi-get result here and may assign null. Most
        /// failures leave the earlier value in place. The version 2 no-such-instance check is the
        /// exception: it replaces Result before failing. Read Result[0] only after a true return.
        /// </summary>
        public VbCollection Result { get; set; }

        /// <summary>
        /// One shared error record. Failing methods set Status to true and overwrite Description,
        /// and only RequestCallBack sets Status back to false. Errors therefore accumulate across
        /// calls until a caller clears them or a successful callback does.
        /// </summary>
        public SnmpWMError Error { get; } = new SnmpWMError();

        public SnmpEngine()
        {
            // Only the chunk length gets an explicit default. Every other setting starts at its
            // type default, so Version is 0 and no request is sent until it is set to 1, 2 or 3.
            BlockSize = 1400;
        }

        // Méthodes

        /* Méthode GET SNMP
		 * Gets a SNMP agent variable
		 * host : target host ip address
		 * requestOid : dot notated get OID
		 * returns true if operation succesful
		 */
        public bool GetSnmp(string host, string requestOid)
        {
            // retval becomes true only when a reply arrives with ErrorStatus 0, and for version 2
            // only when it also passes the text check. A missing reply or an agent error leaves it
            // false and falls through to the final return. Exceptions return false at once.
            bool retval = false;
            // Used only by the version 3 branch. The version 1 and 2 branches each build their own
            // IpAddress from host.
            IpAddress peer = new IpAddress(host);

            //Set Agent security parameters
            switch (Version)
            {
                case 1:
                    OctetString octCommunity_r = new OctetString(Comunity_Read);
                    // Version 1 uses the read community. A new target is built on every call with
                    // the current Timeout and Retry, so changes to those properties take effect on
                    // the next request without any reset.
                    AgentParameters arr_1 = new AgentParameters(SnmpVersion.Ver1, octCommunity_r);
                    IpAddress peer_1 = new IpAddress(host);
                    UdpTarget udpTarget_1 = new UdpTarget((IPAddress)peer_1);
                    udpTarget_1.Timeout = Timeout;
                    udpTarget_1.Retry = Retry;

                    //Construct the SNMP packet
                    Pdu pdu_1 = new Pdu(PduType.Get);
                    pdu_1.VbList.Add(requestOid);

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        // The cast to SnmpV1Packet matches the Ver1 agent parameters. An exception
                        // thrown by Request or by the cast ends in the catch below, which stores
                        // the message in Error and returns false.
                        SnmpV1Packet result_1 = (SnmpV1Packet)udpTarget_1.Request(pdu_1, arr_1);

                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_1 != null)
                        {
                            // ErrorStatus other then 0 is an error returned by 
                            // the Agent - see SnmpConstants for error definitions
                            if (result_1.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                "Error in SNMP reply. Error {0} index {1}",
                                result_1.Pdu.ErrorStatus,
                                result_1.Pdu.ErrorIndex);
                            }
                            else
                            {
                                Result = result_1.Pdu.VbList;
                                // Reply variable bindings storage
                                retval = true;
                            }
                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                        }
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }
                    break;

                case 2:
                    // Define Agent parameters class
                    OctetString octCommunity_r2 = new OctetString(Comunity_Read);
                    AgentParameters arr_2 = new AgentParameters(SnmpVersion.Ver2, octCommunity_r2);
                    IpAddress peer_2 = new IpAddress(host);
                    UdpTarget udpTarget_2 = new UdpTarget((IPAddress)peer_2);
                    udpTarget_2.Timeout = Timeout;
                    udpTarget_2.Retry = Retry;

                    //Construct the SNMP packet
                    Pdu pdu_2 = new Pdu(PduType.Get);
                    pdu_2.VbList.Add(requestOid);

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        SnmpV2Packet result_2 = (SnmpV2Packet)udpTarget_2.Request(pdu_2, arr_2);

                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_2 != null)
                        {
                            // ErrorStatus other then 0 is an error returned by 
                            // the Agent - see SnmpConstants for error definitions
                            if (result_2.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                "Error in SNMP reply. Error {0} index {1}",
                                result_2.Pdu.ErrorStatus,
                                result_2.Pdu.ErrorIndex);
                            }
                            else
                            {
                                Result = result_2.Pdu.VbList;
                                // Version 2 agents can report a missing object as a special value
                                // rather than as an error status. This code treats any first value
                                // whose text contains "SNMP" as such a case and returns false.
                                // Result has already been replaced with that reply when this check
                                // fails.
                                if (!Result[0].Value.ToString().Contains("SNMP"))
                                {
                                    // Reply variable bindings storage
                                    retval = true;
                                }
                                else
                                {
                                    Error.Status = true;
                                    Error.Description = "SNMP No-Such-Instance";
                                }
                            }
                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                        }
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }
                    break;

                // Version 3 sends no community. Engine discovery must succeed before the Get is
                // sent, and the credentials chosen by AuthPrivMode are applied to param only after
                // discovery has filled in the agent's engine details.
                case 3:
                    // Create Target
                    UdpTarget _target = new UdpTarget((IPAddress)peer);

                    // Create parameters - this will be overwritten by the engine discovery function
                    SecureAgentParameters param = new SecureAgentParameters();

                    // Create packet
                    SnmpV3Packet result = new SnmpV3Packet();

                    // Do engine discovery against the agent first
                    // Use xxxxxSecureAgentxxx in case of V3. That class knows how
                    // to do agent and engine id discovering.
                    if (!_target.Discovery(param))
                    {
                        ((UdpTransport)_target).Close();
                        // A failed discovery means the agent never answered the engine probe. The
                        // target is closed and false is returned before any credentials or Get PDU
                        // are used.
                        Error.Status = true;
                        Error.Description = "Discovery failed. Unable to continue...";
                        return false;
                    }

                    // pdu_1 is the variable declared in case 1. C# switch sections share one
                    // scope, so case 3 can assign a new Get PDU to it here before using it.
                    pdu_1 = new Pdu(PduType.Get);

                    pdu_1.VbList.Add(requestOid);

                    // Set user context to the security name. We need this one when
                    // parsing report and create key set at the engine discovery phase
                    // for the password to key conversion.

                    switch (AuthPrivMode)
                    {
                        case 0:
                            param.noAuthNoPriv(SecurityName);
                            break;
                        case 1:
                            param.authNoPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue);
                            break;
                        case 2:
                            // authPriv needs both the authentication and the privacy secret. The
                            // two enum casts pass the stored integers to the library as they are.
                            param.authPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue, (PrivacyProtocols)PrivacyType, Privacyvalue);
                            break;
                        default:
                            break;
                    }

                    try
                    {
                        result = (SnmpV3Packet)_target.Request(pdu_1, param);
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }

                    // If result is null then agent didn't reply or we couldn't parse the reply.
                    if (result != null)
                    {
                        // If pdu type returned is a reportPdu
                        if (result.ScopedPdu.Type == PduType.Report)
                        {
                            Error.Status = true;
                            // A Report PDU signals a security or engine-level problem rather than
                            // data. The loop overwrites Description on each binding, so it ends up
                            // holding the text of the last binding in the report, and retval stays
                            // false.
                            string report = SNMPV3ReportError.TranslateError(result);
                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                Error.Description = "SNMP v3 report: " + string.Format("{0} -> ({1}) {2}",
                                  v.Oid.ToString(), SnmpConstants.GetTypeName(v.Value.Type), v.Value.ToString());
                            }
                        }
                        // If ErrorStatus is something but 0 then there is a problem with SNMP request
                        else if (result.ScopedPdu.ErrorStatus != 0)
                        {
                            Error.Status = true;
                            Error.Description = string.Format("SNMP Error: {0} ({1}): {2}",
                                SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus),
                                result.ScopedPdu.ErrorStatus,
                                result.ScopedPdu.ErrorIndex);
                        }
                        else
                        {
                            Result = result.ScopedPdu.VbList;
                            retval = true;
                        }
                    }
                    break;
            }
            return retval;
        }


        /// <summary>
        /// Sends every OID in one Get PDU and returns the reply's bindings, or null on any failure.
        /// Unlike GetSnmp, it does not store into Result, so callers keep the return value
        /// themselves. A single bad object fails the whole request. Version 1 reports it through
        /// ErrorStatus, and version 2 through the "SNMP" text check, which looks only at the first
        /// binding.
        /// </summary>
        public VbCollection GetMultipleSnmp(string Host, string[] requestOid)
        {
            int i;
            VbCollection ObjResults = new VbCollection();
            Pdu pdu_1 = new Pdu(PduType.Get);

            // The PDU is built once, before the switch, and whichever version branch runs sends
            // it. Its bindings appear in the same order as requestOid, which the table readers
            // rely on when they lay out the results.
            for (i = 0; i <= requestOid.Length - 1; i++)
            {
                pdu_1.VbList.Add(requestOid[i]);
            }

            switch (Version)
            {
                case 1:
                    OctetString octCommunity_r = new OctetString(Comunity_Read);
                    AgentParameters arr_1 = new AgentParameters(SnmpVersion.Ver1, octCommunity_r);
                    IpAddress peer_1 = new IpAddress(Host);
                    UdpTarget udpTarget_1 = new UdpTarget((IPAddress)peer_1);
                    udpTarget_1.Timeout = Timeout;
                    udpTarget_1.Retry = Retry;
                    try
                    {
                        SnmpV1Packet result_1 = (SnmpV1Packet)udpTarget_1.Request(pdu_1, arr_1);
                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_1 != null)
                        {
                            if (result_1.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                    "Error in SNMP reply. Error {0} index {1}",
                                    result_1.Pdu.ErrorStatus,
                                    result_1.Pdu.ErrorIndex);
                                return null;
                            }
                            ObjResults = result_1.Pdu.VbList;
                            return ObjResults;
                            // Reply variable bindings storage

                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                            return null;
                        }
                    }
                    catch (Exception ex) { Error.Status = true; Error.Description = ex.Message; return null; }
                    break;
                case 2:
                    // Define Agent parameters class
                    OctetString octCommunity_r2 = new OctetString(Comunity_Read);
                    AgentParameters arr_2 = new AgentParameters(SnmpVersion.Ver2, octCommunity_r2);
                    IpAddress peer_2 = new IpAddress(Host);
                    UdpTarget udpTarget_2 = new UdpTarget((IPAddress)peer_2);
                    udpTarget_2.Timeout = Timeout;
                    udpTarget_2.Retry = Retry;

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        SnmpV2Packet result_2 = (SnmpV2Packet)udpTarget_2.Request(pdu_1, arr_2);

                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_2 != null)
                        {
                            // ErrorStatus other then 0 is an error returned by 
                            // the Agent - see SnmpConstants for error definitions
                            if (result_2.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                    "Error in SNMP reply. Error {0} index {1}",
                                    result_2.Pdu.ErrorStatus,
                                    result_2.Pdu.ErrorIndex);
                                return null;
                            }
                            else
                            {
                                ObjResults = result_2.Pdu.VbList;
                                if (!ObjResults[0].Value.ToString().Contains("SNMP"))
                                {
                                    return ObjResults;
                                }
                                else
                                {
                                    Error.Status = true;
                                    Error.Description = "SNMP No-Such-Instance";
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                            return null;
                        }
                    }
                    catch (Exception ex) { Error.Status = true; Error.Description = ex.Message; return null; }
                    break;

                case 3:
                    // Create Target
                    IpAddress agent = new IpAddress(Host);
                    // Same discovery-then-credentials sequence as the version 3 branch of GetSnmp.
                    // pdu_1 already holds every requested OID, so nothing is added to it after
                    // discovery.
                    UdpTarget _target = new UdpTarget((IPAddress)agent);

                    // Create parameters - this will be overwritten by the engine discovery function
                    SecureAgentParameters param = new SecureAgentParameters();

                    // Create packet
                    SnmpV3Packet result = new SnmpV3Packet();

                    // Do engine discovery against the agent first
                    // Use xxxxxSecureAgentxxx in case of V3. That class knows how
                    // to do agent and engine id discovering.
                    if (!_target.Discovery(param))
                    {
                        ((UdpTransport)_target).Close();
                        Error.Status = true;
                        Error.Description = "Discovery failed. Unable to continue...";
                        return null;
                    }

                    // Set user context to the security name. We need this one when
                    // parsing report and create key set at the engine discovery phase
                    // for the password to key conversion.

                    switch (AuthPrivMode)
                    {
                        case 0:
                            param.noAuthNoPriv(SecurityName);
                            break;
                        case 1:
                            param.authNoPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue);
                            break;
                        case 2:
                            param.authPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue, (PrivacyProtocols)PrivacyType, Privacyvalue);
                            break;
                        default:
                            break;
                    }

                    try
                    {
                        result = (SnmpV3Packet)_target.Request(pdu_1, param);
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return null;
                    }

                    // If result is null then agent didn't reply or we couldn't parse the reply.
                    if (result != null)
                    {
                        // If pdu type returned is a reportPdu
                        if (result.ScopedPdu.Type == PduType.Report)
                        {
                            Error.Status = true;
                            string report = SNMPV3ReportError.TranslateError(result);
                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                Error.Description = "SNMP v3 report: " + string.Format("{0} -> ({1}) {2}",
                                  v.Oid.ToString(), SnmpConstants.GetTypeName(v.Value.Type), v.Value.ToString());
                            }
                            // Here a report reply or an error reply returns null immediately, and
                            // a null reply falls through to the final return null.
                            return null;
                        }
                        // If ErrorStatus is something but 0 then there is a problem with SNMP request
                        else if (result.ScopedPdu.ErrorStatus != 0)
                        {
                            Error.Status = true;
                            Error.Description = string.Format("SNMP Error: {0} ({1}): {2}",
                                SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus),
                                result.ScopedPdu.ErrorStatus,
                                result.ScopedPdu.ErrorIndex);
                            return null;
                        }
                        else
                        {
                            ObjResults = result.ScopedPdu.VbList;
                            return ObjResults;
                        }
                    }
                    break;
            }
            // Reached when Version matches no case and when a version 3 request gets no parsable
            // reply.
            return null;
        }

        /// <summary>
        /// Completion handler with the signature of the library's asynchronous request callback. On
        /// NoError with a packet, it stores the packet's bindings in Result and clears
        /// Error.Status. A missing packet or any other result records a no-response error instead.
        /// In every case it then closes the _target field if that field is set.
        /// </summary>
        public void RequestCallBack(AsyncRequestResult result, SnmpPacket packet)
        {
            if (result == AsyncRequestResult.NoError)
            {
                if (packet != null)
                {
                    Pdu pdu = packet.Pdu;

                    if (result == AsyncRequestResult.NoError)
                    {
                        Result = pdu.VbList;
                        Error.Status = false;
                    }
                }
                else
                {
                    Error.Status = true;
                    Error.Description = "No response received from SNMP agent";
                }
            }
            else
            {
                Error.Status = true;
                Error.Description = "No response received from SNMP agent";
            }

            // Close down communication
            if (_target != null)
            {
                _target.Close();
            }
        }

        /* Méthode GET NEXT SNMP
		 * Gets a SNMP agent variable
		 * Host : target host ip address
		 * requestOid : dot notated get OID
		 * returns true if operation succesful
		 */
        public bool GetNextSnmp(string Host, string requestOid)
        {
            // Same three version branches as GetSnmp, but the PDU type is GetNext. On success
            // Result[0] holds the first object after requestOid in OID order, with both its OID
            // and its value. GetAllExtCptCol walks a table by feeding that returned OID back in as
            // the next requestOid.
            bool retval = false;
            IpAddress peer = new IpAddress(Host);

            //Set Agent security parameters

            switch (Version)
            {
                case 1:
                    OctetString octCommunity_r = new OctetString(Comunity_Read);
                    AgentParameters arr_1 = new AgentParameters(SnmpVersion.Ver1, octCommunity_r);
                    IpAddress peer_1 = new IpAddress(Host);
                    UdpTarget udpTarget_1 = new UdpTarget((IPAddress)peer_1);
                    udpTarget_1.Timeout = Timeout;
                    udpTarget_1.Retry = Retry;

                    //Construct the SNMP packet
                    Pdu pdu_1 = new Pdu(PduType.GetNext);
                    pdu_1.VbList.Add(requestOid);

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        SnmpV1Packet result_1 = (SnmpV1Packet)udpTarget_1.Request(pdu_1, arr_1);

                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_1 != null)
                        {
                            // ErrorStatus other then 0 is an error returned by 
                            // the Agent - see SnmpConstants for error definitions
                            if (result_1.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                "Error in SNMP reply. Error {0} index {1}",
                                result_1.Pdu.ErrorStatus,
                                result_1.Pdu.ErrorIndex);
                            }
                            else
                            {
                                Result = result_1.Pdu.VbList;
                                // Reply variable bindings storage
                                retval = true;
                            }
                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                        }
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }
                    break;

                case 2:
                    // Define Agent parameters class
                    OctetString octCommunity_r2 = new OctetString(Comunity_Read);
                    AgentParameters arr_2 = new AgentParameters(SnmpVersion.Ver2, octCommunity_r2);
                    IpAddress peer_2 = new IpAddress(Host);
                    UdpTarget udpTarget_2 = new UdpTarget((IPAddress)peer_2);
                    udpTarget_2.Timeout = Timeout;
                    udpTarget_2.Retry = Retry;

                    //Construct the SNMP packet
                    Pdu pdu_2 = new Pdu(PduType.GetNext);
                    pdu_2.VbList.Add(requestOid);

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        SnmpV2Packet result_2 = (SnmpV2Packet)udpTarget_2.Request(pdu_2, arr_2);

                        // If result is null then agent didn't reply or we couldn't parse the reply.
                        if (result_2 != null)
                        {
                            // ErrorStatus other then 0 is an error returned by 
                            // the Agent - see SnmpConstants for error definitions
                            if (result_2.Pdu.ErrorStatus != 0)
                            {
                                Error.Status = true;
                                Error.Description = string.Format(
                                "Error in SNMP reply. Error {0} index {1}",
                                result_2.Pdu.ErrorStatus,
                                result_2.Pdu.ErrorIndex);
                            }
                            else
                            {
                                Result = result_2.Pdu.VbList;
                                // For a walk this check matters at the end of a subtree. A next
                                // value whose text contains "SNMP" makes the call return false,
                                // which stops the caller's loop just like a request failure does.
                                if (!Result[0].Value.ToString().Contains("SNMP"))
                                {
                                    // Reply variable bindings storage
                                    retval = true;
                                }
                                else
                                {
                                    Error.Status = true;
                                    Error.Description = "SNMP No-Such-Instance";
                                }
                            }
                        }
                        else
                        {
                            Error.Status = true;
                            Error.Description = "No response received from SNMP agent";
                        }
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }
                    break;

                case 3:
                    // Create Target
                    UdpTarget _target = new UdpTarget((IPAddress)peer);

                    // Create parameters - this will be overwritten by the engine discovery function
                    SecureAgentParameters param = new SecureAgentParameters();

                    // Create packet
                    SnmpV3Packet result = new SnmpV3Packet();

                    // Do engine discovery against the agent first
                    // Use xxxxxSecureAgentxxx in case of V3. That class knows how
                    // to do agent and engine id discovering.
                    if (!_target.Discovery(param))
                    {
                        _target.Close();
                        Error.Status = true;
                        Error.Description = "Discovery failed. Unable to continue...";
                        return false;
                    }

                    // Create the request and add some vb's to the collection.
                    pdu_1 = new Pdu(PduType.GetNext);

                    pdu_1.VbList.Add(requestOid);

                    // Set user context to the security name. We need this one when
                    // parsing report and create key set at the engine discovery phase
                    // for the password to key conversion.

                    switch (AuthPrivMode)
                    {
                        case 0:
                            param.noAuthNoPriv(SecurityName);
                            break;
                        case 1:
                            param.authNoPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue);
                            break;
                        case 2:
                            param.authPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue, (PrivacyProtocols)PrivacyType, Privacyvalue);
                            break;
                        default:
                            break;
                    }

                    // Make SNMP request out of this manager instance to the peer and store the result
                    // back in SnmpPacket object
                    try
                    {
                        result = (SnmpV3Packet)_target.Request(pdu_1, param);
                    }
                    catch (Exception ex)
                    {
                        Error.Status = true;
                        Error.Description = ex.Message;
                        return false;
                    }
                    // If result is null then agent didn't reply or we couldn't parse the reply.
                    if (result != null)
                    {
                        // If pdu type returned is a reportPdu
                        if (result.ScopedPdu.Type == PduType.Report)
                        {
                            Error.Status = true;
                            string report = SNMPV3ReportError.TranslateError(result);
                            foreach (Vb v in result.ScopedPdu.VbList)
                            {
                                Error.Description = "SNMP v3 report: " + string.Format("{0} -> ({1}) {2}",
                                  v.Oid.ToString(), SnmpConstants.GetTypeName(v.Value.Type), v.Value.ToString());
                            }
                        }
                        // If ErrorStatus is something but 0 then there is a problem with SNMP request
                        else if (result.ScopedPdu.ErrorStatus != 0)
                        {
                            Error.Status = true;
                            Error.Description = string.Format("SNMP Error: {0} ({1}): {2}",
                                SnmpError.ErrorMessage(result.ScopedPdu.ErrorStatus),
                                result.ScopedPdu.ErrorStatus,
                                result.ScopedPdu.ErrorIndex);
                        }
                        else
                        {
                            Result = result.ScopedPdu.VbList;
                            retval = true;
                        }
                    }
                    break;
            }
            return retval;
        }

        /* Méthode PUT SNMP
		 * Puts a SNMP agent variable
		 * host : target host ip address
		 * oidValue : dot notated OID and value to be set
		 * returns true if operation succesful
		 */
        public bool SetSnmp(string host, Vb oidValue)
        {
            // Writes one binding with a Set PDU and returns true only when the agent answers with
            // ErrorStatus 0. In the version 2 and 3 branches the target is closed on every path
            // before the method returns, including after an exception.
            bool retval = false;

            Pdu pdu = new Pdu();
            IpAddress peer = new IpAddress(host);
            UdpTarget target = new UdpTarget((IPAddress)new IpAddress(host));


            switch (Version)
            {
                case 1:
                    break;
                case 2:
                    // Version 2 writes with Comunity_Write, while the read methods use
                    // Comunity_Read.
                    OctetString octCommunity_w2 = new OctetString(Comunity_Write);
                    AgentParameters arr_2 = new AgentParameters(SnmpVersion.Ver2, octCommunity_w2);
                    SnmpV2Packet result_2 = new SnmpV2Packet();

                    pdu.Reset();

                    // Set PDU type
                    pdu.Type = PduType.Set;

                    // Add object to be set to the PDU
                    pdu.VbList.Add(oidValue);

                    // Make SNMP request
                    try
                    {
                        // Note, this is an unsecured request
                        result_2 = (SnmpV2Packet)target.Request(pdu, arr_2);
                    }
                    catch (Exception ex)             // If there are problems ...
                    {
                        Error.Status = true;
                        Error.Description = string.Format("Exception: {0}", ex.Message);
                        target.Close();
                        return false;
                    }

                    // A null reply means no answer or one that could not be parsed. Error is set,
                    // and execution continues to the close below rather than returning early.
                    if (result_2 == null)
                    {
                        Error.Status = true;
                        Error.Description = "Error in sending SNMP request.";
                    }
                    // SNMP agent may return an error code in its response PDU, check for this error code.
                    else if (result_2.Pdu.ErrorStatus != 0)
                    {
                        // agent reported an error with the request
                        Error.Status = true;
                        Error.Description = string.Format("SNMP agent returned ErrorStatus {0} on index {1}", result_2.Pdu.ErrorStatus, result_2.Pdu.ErrorIndex);
                    }
                    else
                    {
                        retval = true;
                    }

                    target.Close();
                    break;

                case 3:
                    // Discovery runs before the Set PDU is filled and before credentials are
                    // applied to aparam, the same order the read methods use for version 3.
                    SecureAgentParameters aparam = new SecureAgentParameters();

                    // Do discovery and find out the engine id
                    if (!target.Discovery(aparam))
                    {
                        Error.Status = true;
                        Error.Description = string.Format("Discovery failed. Unable to continue...", new object[] { });
                        target.Close();
                        return false;
                    }

                    pdu.Reset();

                    // Set PDU type
                    pdu.Type = PduType.Set;

                    // Add object to be set to the PDU
                    pdu.VbList.Add(oidValue);

                    switch (AuthPrivMode)
                    {
                        case 0:
                            aparam.noAuthNoPriv(SecurityName);
                            break;
                        case 1:
                            aparam.authNoPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue);
                            break;
                        case 2:
                            aparam.authPriv(SecurityName, (AuthenticationDigests)AuthenticationType, Authenticationvalue, (PrivacyProtocols)PrivacyType, Privacyvalue);
                            break;
                        default:
                            break;
                    }

                    // Make SNMP request
                    SnmpV3Packet result_3 = new SnmpV3Packet();

                    try
                    {
                        result_3 = (SnmpV3Packet)target.Request(pdu, aparam);
                    }
                    catch (Exception ex)
                    {
                        // If exception happened it will be returned here
                        Error.Status = true;
                        Error.Description = string.Format("Error: {0}", ex.Message);
                        // Setting result_3 to null routes the exception case through the common
                        // close below instead of returning, so the target is released on this path
                        // too.
                        result_3 = null;
                    }

                    // If result is null then agent didn't reply or we couldn't parse the reply.
                    if (result_3 != null)
                    {
                        // If pdu type returned is a reportPdu
                        if (result_3.ScopedPdu.Type == PduType.Report)
                        {
                            // A report reply is written to the console and leaves retval false.
                            System.Console.WriteLine("SNMP v3 report:");
                            foreach (Vb v in result_3.ScopedPdu.VbList)
                            {
                                System.Console.WriteLine("{0} -> ({1}) {2}",
                                  v.Oid.ToString(), SnmpConstants.GetTypeName(v.Value.Type), v.Value.ToString());
                            }
                        }
                        // If ErrorStatus is something but 0 then there is a problem with SNMP request
                        else if (result_3.ScopedPdu.ErrorStatus != 0)
                        {
                            Error.Status = true;
                            Error.Description = string.Format("SNMP Error: {0} ({1}): {2}",
                                SnmpError.ErrorMessage(result_3.ScopedPdu.ErrorStatus),
                                result_3.ScopedPdu.ErrorStatus,
                                result_3.ScopedPdu.ErrorIndex);
                        }
                        else
                        {
                            // On success the bindings the agent echoes back are printed to the
                            // console before returning true.
                            foreach (Vb v in result_3.ScopedPdu.VbList)
                            {
                                System.Console.WriteLine("{0} -> ({1}) {2}",
                                v.Oid.ToString(), SnmpConstants.GetTypeName(v.Value.Type), v.Value.ToString());
                            }
                            retval = true;
                        }
                    }
                    target.Close();
                    break;
                default:
                    break;
            }

            return retval;
        }

        /************************************************************/
        /********************* Methodes SNMP ************************/
        /************************************************************/
        // Methode pour demander la sauvegarde de la configuration dans la meoire flash
        public bool SaveConfig(string host, string range)
        {
            // Asks the device to save its configuration by writing CONFIG_SAVE.Save (1) to
            // OID_ADMIN_SAVE. The return value is exactly the result of SetSnmp.
            bool retval = false;

            Vb vbTmp = new Vb(new Oid(OID_ADMIN_SAVE), new Integer32((int)CONFIG_SAVE.Save));
            if (SetSnmp(host, vbTmp))
            {
                retval = true;
            }

            return retval;

        }

        // Methode pour demander l'appliquation de la configuration
        public bool ApplyConfig(string host, string range)
        {
            // Writes CONFIG_APPLY.Enable (2) to OID_ADMIN_APPLY. When range equals "g", it then
            // writes Reset to OID_ADMIN_RESET, and the method returns the result of that second
            // write. For example, an apply that succeeds followed by a reset that fails returns
            // false. Any other range, including null, skips the reset.
            bool retval = false;

            Vb vbTmp = new Vb(new Oid(OID_ADMIN_APPLY), new Integer32((int)CONFIG_APPLY.Enable));
            if (SetSnmp(host, vbTmp))
            {
                retval = true;
                if (range == "g")
                {
                    Vb vbTmp_2 = new Vb(new Oid(OID_ADMIN_RESET), new Integer32((int)CONFIG_RESET.Reset));
                    retval = SetSnmp(host, vbTmp_2);
                }
            }

            return retval;
        }

        // Methode pour demander la sauvegarde et l'appliquation de la configuration
        public bool SaveAndApplyConfig(string host, string range)
        {
            // Chains save, then apply, then the optional reset, stopping at the first failed
            // write. For example, if the save succeeds and the apply fails, the method returns
            // false and no reset is sent. If the save fails, the apply is never sent.
            bool retval = false;

            Vb vbTmp = new Vb(new Oid(OID_ADMIN_SAVE), new Integer32((int)CONFIG_SAVE.Save));
            Vb vbTmp2 = new Vb(new Oid(OID_ADMIN_APPLY), new Integer32((int)CONFIG_APPLY.Enable));
            if (SetSnmp(host, vbTmp))
            {
                if (SetSnmp(host, vbTmp2))
                {
                    retval = true;
                    if (range == "g")
                    {
                        Vb vbTmp_2 = new Vb(new Oid(OID_ADMIN_RESET), new Integer32((int)CONFIG_RESET.Reset));
                        retval = SetSnmp(host, vbTmp_2);
                    }
                }
            }

            return retval;
        }

        // Methode pour recupérer les données des tables SNMP
        public bool GetTable(string Host, string RequestOid, ref List<uint> TabCol, ref Dictionary<string, Dictionary<uint, AsnType>> Resultat, int MaxRep)
        {
            // Walks a whole table with GetBulk requests and fills Resultat, keyed by row instance
            // string and then by column number, adding each new column number to TabCol. Both
            // collections come in by ref and are only added to, so existing entries survive and
            // matching cells are overwritten. It always speaks version 2 with Comunity_Read,
            // whatever Version holds.
            bool Retval = true;
            Pdu Requete = new Pdu();
            Oid LastOid, OidDeDepart;
            SnmpPacket Reponse;
            IpAddress Agent = new IpAddress(Host);
            UdpTarget Target = new UdpTarget((IPAddress)Agent);
            OidDeDepart = new Oid(RequestOid);
            Requete = Pdu.GetBulkPdu();
            Requete.VbList.Add(OidDeDepart);
            // NonRepeaters 0 makes the single binding repeat. MaxRep caps how many following
            // objects the agent returns per request, so a larger value means fewer round trips and
            // larger replies.
            Requete.NonRepeaters = 0;
            Requete.MaxRepetitions = MaxRep;
            // LastOid starts as a copy of the root so the loop condition holds on the first pass.
            // The copy keeps later changes to LastOid from affecting OidDeDepart.
            LastOid = (Oid)OidDeDepart.Clone();

            AgentParameters mAgentparam = new AgentParameters(SnmpVersion.Ver2, new OctetString(Comunity_Read));

            // The walk continues while the last OID received lies under the root. Once a reply
            // runs past the table, LastOid leaves the subtree and the loop ends.
            while (OidDeDepart.IsRootOf(LastOid))
            {
                try
                {
                    Reponse = Target.Request(Requete, mAgentparam);
                }
                catch (Exception ex)
                {
                    Error.Status = true;
                    Error.Description = string.Format("Request failed: {0}", ex.Message);
                    Target.Close();
                    return false;
                }

                // A reply of another version or an agent error aborts the walk and returns false.
                // Cells gathered in earlier passes stay in Resultat and TabCol.
                if (Reponse.Version != SnmpVersion.Ver2)
                {
                    Error.Status = true;
                    Error.Description = string.Format("Received wrong SNMP version response packet.", new object[] { });
                    Target.Close();
                    return false;
                }
                else if (Reponse.Pdu.ErrorStatus != 0)
                {
                    Error.Status = true;
                    Error.Description = string.Format("SNMP agent returned error {0} for request Vb index {1}",
                      Reponse.Pdu.ErrorStatus, Reponse.Pdu.ErrorIndex);
                    Target.Close();
                    return false;
                }
                else
                {
                    foreach (Vb v in Reponse.Pdu.VbList)
                    {
                        // LastOid is updated before the subtree test. The first binding outside
                        // the table therefore becomes LastOid, and that both stops the request
                        // refresh below and ends the while loop.
                        LastOid = (Oid)v.Oid.Clone();
                        if (!OidDeDepart.IsRootOf(v.Oid))
                        {
                            break;
                        }

                        // Get child OID
                        uint[] child = Oid.GetChildIdentifiers(OidDeDepart, v.Oid);
                        // Get instance OID
                        uint[] instance = new uint[child.Length - 1 + 1];
                        // For example, the root 1.3.6.1.2.1.2.2.1 and a binding
                        // 1.3.6.1.2.1.2.2.1.2.5 give child {2, 5}. The first identifier, 2, is the
                        // column. Array.Copy moves the identifiers after it, here 5, to the front
                        // of instance, which InstanceToString then joins with dots into the row
                        // key.
                        Array.Copy(child, 1, instance, 0, child.Length - 1);
                        string Ligne = null;
                        Ligne = InstanceToString(instance);
                        // Get column OID
                        uint Colonne = child[0];
                        if (!TabCol.Contains(Colonne))
                        {
                            TabCol.Add(Colonne);
                        }

                        // The inner dictionary is created for the first cell seen in a row. Values
                        // are cloned, so the stored cells do not share objects with the reply
                        // packet.
                        if (Resultat.ContainsKey(Convert.ToString(Ligne)))
                        {
                            Resultat[Convert.ToString(Ligne)][Colonne] = (AsnType)v.Value.Clone();
                        }
                        else
                        {
                            Resultat[Convert.ToString(Ligne)] = new Dictionary<uint, AsnType>();
                            Resultat[Convert.ToString(Ligne)][Colonne] = (AsnType)v.Value.Clone();
                        }
                    }
                }

                // The next bulk request resumes from the last OID returned, so each pass continues
                // where the previous one stopped. This step is skipped on the final pass, because
                // LastOid has already left the table.
                if (OidDeDepart.IsRootOf(LastOid))
                {
                    Requete.VbList.Clear();
                    Requete.VbList.Add(LastOid);
                    Requete.NonRepeaters = 0;
                    Requete.MaxRepetitions = MaxRep;
                }
            }

            Target.Close();
            return Retval;
        }


        // Methode que calcule la taille de la table SNMP grâce à l'OID de la 1ere colonne
        public bool GetAllTable(string Host, string RequestOid, ref string[,] TabRes, ref int CptCol, int CptLigne)
        {
            // Reads a table through SimpleSnmp version 2 GetNext calls in two phases. First it
            // counts how many successive objects lie under RequestOid, and that count becomes
            // CptCol. Then it fills a 1-based TabRes of CptLigne rows by CptCol columns with one
            // GetNext per cell. Row 0 and column 0 of TabRes stay null.
            bool Retval = true;

            int i;
            int j;
            Oid FirstCol = new Oid(RequestOid);
            Oid NextCol = FirstCol;
            Oid LastCol = NextCol;
            List<uint> TabCol = new List<uint>();
            Dictionary<Oid, AsnType> TabValue;
            List<KeyValuePair<Oid, AsnType>> Resultat = new List<KeyValuePair<Oid, AsnType>>();
            Oid StepOid = NextCol;
            bool Continue = true;
            string Valeur;
            SimpleSnmp Snmp = new SimpleSnmp(Host, Comunity_Read);
            // Returns false at once if SimpleSnmp reports the host or community as unusable.
            // TabRes and CptCol are left untouched in that case.
            if (!Snmp.Valid)
            {
                return false;
            }
            // Recup des parties variables (colonnes) du OID
            CptCol = 0;
            StepOid = NextCol;

            // Counting phase. Each GetNext steps on from the last OID found under FirstCol, and
            // CptCol counts every object inside the subtree, across all columns and rows. The loop
            // stops at the first object outside the subtree, or when GetNext returns null.
            while (Continue)
            {
                TabValue = Snmp.GetNext(SnmpVersion.Ver2, new string[] { StepOid.ToString() });
                if (TabValue != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> v in TabValue)
                    {
                        if (FirstCol.IsRootOf(v.Key))
                        {
                            LastCol = v.Key;
                            CptCol = CptCol + 1;
                            StepOid = v.Key;
                        }
                        else
                        {
                            Continue = false;
                        }
                    }
                }
                else
                {
                    Continue = false;
                }
            }
            // IndexNextCol holds the root's identifiers, and its last element goes up by one after
            // each row below. Row i therefore starts from the root with its last identifier raised
            // by i-1. For example, with OID_ASSOCIATION_TABLE (ending in 7.9.1), row 2 starts its
            // GetNext chain from 7.9.2.
            uint[] IndexNextCol = FirstCol.ToArray();
            int Taille = IndexNextCol.Length;
            int Valmax = Convert.ToInt32(IndexNextCol[Taille - 1]);
            // LastCol is reset to the root, so the first cell of row 1 is the object immediately
            // after it.
            LastCol = FirstCol;

            //Recuperation des valeurs
            TabRes = new string[CptLigne + 1, CptCol + 1];
            for (i = 1; i <= CptLigne; i++)
            {
                for (j = 1; j <= CptCol; j++)
                {
                    // Each cell holds the object that follows the previous one. LastCol advances
                    // only when the reply stays under NextCol, so a reply outside that prefix is
                    // still written to the cell but the next cell repeats the same request.
                    TabValue = Snmp.GetNext(SnmpVersion.Ver2, new string[] { LastCol.ToString() });
                    if (TabValue != null)
                    {
                        foreach (KeyValuePair<Oid, AsnType> v in TabValue)
                        {
                            Resultat.Add(v);
                            TabRes[i, j] = v.Value.ToString();
                            if (NextCol.IsRootOf(v.Key))
                            {
                                LastCol = v.Key;
                            }
                        }
                    }
                    else
                    {
                        // A null reply puts an empty string in the cell rather than leaving it
                        // null.
                        Valeur = "";
                        TabRes[i, j] = Valeur;
                    }
                }
                IndexNextCol[Taille - 1] += Convert.ToUInt32(1);
                LastCol = new Oid(IndexNextCol);
                NextCol = LastCol;
            }
            // Past the Valid check the method returns true, even when cells came back empty.
            return Retval;
        }

        public bool GetQuickTable(string Host, string Oid, ref string[,] TabRes, ref int CptCol, int CptLigne, string Index = "1")
        {
            // Fetches a table with one multi-OID Get rather than a walk. It first learns a list of
            // index values by walking under the root extended with Index. It then builds one
            // request OID for every value and row number and lays the replies into a 1-based grid
            // of CptLigne + 1 by CptCol + 1. CptCol is replaced by the number of values found.
            bool Retval = true;
            int i;
            int j;
            Oid RacineDeLaTable = new Oid(Oid);
            String[] Valeurs;
            string Valeur;
            string[] TabOID;
            Dictionary<Oid, AsnType> Resultat;
            SimpleSnmp Snmp = new SimpleSnmp(Host, Comunity_Read);
            if (!Snmp.Valid)
            {
                return false;
            }
            // The instance Timeout and Retry are copied onto the SimpleSnmp session before any
            // request.
            Snmp.Timeout = Timeout;
            Snmp.Retry = Retry;
            Oid RacineRecup = new Oid();
            // RacineRecup refers to the same Oid object as RacineDeLaTable, so Add appends Index
            // to that object. Request OIDs are built later from the string parameter Oid, not from
            // this object, so the append does not leak into them.
            RacineRecup = RacineDeLaTable;
            RacineRecup.Add(Index);
            // The values found under root.Index, not their OIDs, become the suffixes. Each value
            // names one group of CptLigne request OIDs, and a null result leaves everything
            // untouched and returns true.
            Valeurs = GetExtCptCol(RacineRecup, Snmp);
            if (Valeurs != null)
            {
                CptCol = Valeurs.Length;
                if (CptCol > 0)
                {
                    // TabOID holds CptLigne × CptCol OIDs in column-major order. Slot
                    // ((i-1)·CptLigne + j) - 1 holds Oid.j.Valeur for group i and row number j.
                    // For example, with CptLigne 3, i = 2 and j = 1 land in slot 3.
                    TabOID = new string[((CptLigne * CptCol) - 1) + 1];
                    for (i = 1; i <= CptCol; i++)
                    {
                        // TraiteIndex passes numeric values through unchanged. Any other value
                        // becomes a length-prefixed list of character codes, so it can be used as
                        // an OID suffix.
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = 1; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[(((i - 1) * CptLigne) + j) - 1] = S.ToString();
                        }
                    }

                    // Remplacement des valeurs

                    Resultat = Snmp.Get(SnmpVersion.Ver2, TabOID);

                    // Affichage des valeurs

                    if (Resultat != null)
                    {
                        // The fill walks the reply in enumeration order and moves to the next
                        // column after CptLigne rows, mirroring the TabOID layout, so it relies on
                        // the returned dictionary enumerating in request order. TabRes is
                        // reallocated only when a reply exists, so a null reply leaves the
                        // caller's array as it was and Retval stays true.
                        TabRes = new string[CptLigne + 1, CptCol + 1];
                        j = 1;
                        i = 1;
                        foreach (KeyValuePair<Oid, AsnType> v in Resultat)
                        {
                            TabRes[j, i] = v.Value.ToString().Trim();
                            j++;
                            if (j > CptLigne)
                            {
                                i++;
                                j = 1;
                            }
                        }
                    }
                }
            }
            return Retval;
        }

        public bool GetAllQuickTable(string Host, string Oid, ref string[,] TabRes, ref int CptCol, int CptLigne, string Index = "1", bool bChercheCptCol = true)
        {
            // Same layout as GetQuickTable, but routed through this class's GetNextSnmp and
            // GetMultipleSnmp, so it follows Version and the version 3 credentials. It returns
            // false when the multi-get fails. With bChercheCptCol false the caller's CptCol is
            // used as given, and the index values are simply "1" to CptCol. Otherwise they are
            // discovered by walking root.Index.
            bool Retval = true;
            int i;
            int j;
            Oid RacineDeLaTable = new Oid(Oid);
            // Must be assigned before GetAllExtCptCol and GetMultipleSnmp run, because the helper
            // reads the host only from this field.
            _hostaddress = Host;
            string[] Valeurs;
            string Valeur;
            string[] TabOID;

            if (!bChercheCptCol)
            {
                // For example, CptCol 3 gives Valeurs {"1", "2", "3"}, which TraiteIndex passes
                // through unchanged as numeric suffixes.
                Valeurs = new string[CptCol];
                for (int k = 1; k <= CptCol; k++)
                {
                    Valeurs[k - 1] = k.ToString();
                }
            }
            else
            {
                Oid RacineRecup = new Oid();
                RacineRecup = RacineDeLaTable;
                RacineRecup.Add(Index);

                Valeurs = GetAllExtCptCol(RacineRecup);

                // If the walk finds nothing, Valeurs stays null and CptCol keeps the caller's
                // value. The guard below then skips the request, and the method returns true with
                // TabRes unchanged.
                if (Valeurs != null)
                {
                    CptCol = Valeurs.Length;
                }
            }
            try
            {
                if (CptCol > 0 && Valeurs != null)
                {
                    TabOID = new string[((CptLigne * CptCol) - 1) + 1];
                    for (i = 1; i <= CptCol; i++)
                    {
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = 1; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[(((i - 1) * CptLigne) + j) - 1] = S.ToString();
                        }
                    }
                    // Remplacement des valeurs
                    Result = GetMultipleSnmp(_hostaddress, TabOID);

                    // Affichage des valeurs
                    if (Result != null)
                    {
                        // The multi-get just above stores its reply in the shared Result,
                        // replacing what the index walk left there. The grid is allocated only
                        // after a non-null reply, and filled column by column in the same order as
                        // TabOID.
                        TabRes = new string[CptLigne + 1, CptCol + 1];
                        j = 1;
                        i = 1;
                        foreach (Vb v in Result)
                        {
                            TabRes[j, i] = v.Value.ToString().Trim();
                            j++;
                            if (j > CptLigne)
                            {
                                i++;
                                j = 1;
                            }
                        }
                    }
                    else
                    {
                        Retval = false;
                    }
                }
            }
            catch (Exception)
            {

                // Rethrows unchanged, so exceptions from the loops or from the multi-get reach the
                // caller with their original stack trace.
                throw;
            }

            return Retval;
        }
        /*************************************
         * Recherche des index de la table SNMP
         * ***********************************/
        private string[] GetAllExtCptCol(Oid rootOid)
        {
            // Walks one column with repeated GetNextSnmp calls starting at rootOid, collecting the
            // text of each value while the returned OID stays under rootOid. It returns null when
            // the first step fails or leaves the subtree, so callers test for null rather than for
            // an empty array.
            string[] Valeurs = null;
            int Compteur = 0;
            string[] TabOID;
            bool Continuer = false;

            TabOID = new string[1];
            TabOID[0] = rootOid.ToString();
            do
            {
                Continuer = false;
                // A successful GetNextSnmp replaces Result. The OID of each binding inside the
                // subtree becomes the next starting point for the walk.
                if (GetNextSnmp(_hostaddress, TabOID[0]) && Result != null)
                {
                    foreach (Vb v in Result)
                    {
                        if (rootOid.IsRootOf(v.Oid))
                        {
                            // The array grows by one per value by copying into a new array.
                            // Math.Min always picks cp.Length here, because cp has exactly
                            // Compteur entries. For example, the fourth value copies 3 entries
                            // into a new array of length 4.
                            string[] cp = Valeurs;
                            Valeurs = new string[Compteur + 1];
                            if (cp != null)
                            {
                                Array.Copy(cp, Valeurs, Math.Min(Compteur + 1, cp.Length));
                            }
                            Valeurs[Compteur] = v.Value.ToString();
                            Compteur = Compteur + 1;
                            TabOID[0] = v.Oid.ToString();
                            Continuer = true;
                        }
                        else
                        {
                            // The first OID outside the subtree ends the walk. A failed request
                            // ends it too, because Continuer is reset to false at the top of every
                            // pass.
                            Continuer = false;
                            break;
                        }
                    }
                }
            } while (Continuer);

            return Valeurs;
        }

        public bool GetOidTable(string Host, string Oid, ref TableSnmp[,] TabRes, ref int CptCol, int CptLigne, string Index = "1")
        {
            // Like GetQuickTable, but each TableSnmp cell records the request OID it was built
            // from as well as the reply value. The grid is allocated before the request, so after
            // a null reply the cells hold their OIDs and no values, and the method still returns
            // true.
            bool Retval = true;
            int i;
            int j;
            Oid RacineDeLaTable = new Oid(Oid);
            String[] Valeurs;
            string Valeur;
            string[] TabOID;
            Dictionary<Oid, AsnType> Resultat;
            SimpleSnmp Snmp = new SimpleSnmp(Host, Comunity_Read);
            if (!Snmp.Valid)
            {
                return false;
            }
            Snmp.Timeout = Timeout;
            Snmp.Retry = Retry;
            Oid RacineRecup = new Oid();
            RacineRecup = RacineDeLaTable;
            RacineRecup.Add(Index);
            Valeurs = GetExtCptCol(RacineRecup, Snmp);
            if (Valeurs != null)
            {
                CptCol = Valeurs.Length;
                if (CptCol > 0)
                {
                    TabOID = new string[((CptLigne * CptCol) - 1) + 1];
                    TabRes = new TableSnmp[CptLigne + 1, CptCol + 1];
                    for (i = 1; i <= CptCol; i++)
                    {
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = 1; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[(((i - 1) * CptLigne) + j) - 1] = S.ToString();
                            // The cell's OID is the same string stored in TabOID, placed at the
                            // matching [row, group] position that the value fill below uses.
                            TabRes[j, i].Oid = S.ToString();
                        }
                    }

                    // Remplacement des valeurs
                    Resultat = Snmp.Get(SnmpVersion.Ver2, TabOID);

                    // Affichage des valeurs

                    if (Resultat != null)
                    {
                        j = 1;
                        i = 1;
                        foreach (KeyValuePair<Oid, AsnType> v in Resultat)
                        {
                            TabRes[j, i].Value = v.Value.ToString().Trim();
                            j++;
                            if (j > CptLigne)
                            {
                                i++;
                                j = 1;
                            }
                        }
                    }
                }
            }
            return Retval;
        }

        public bool GetAllOidTable(string Host, string Oid, ref TableSnmp[,] TabRes, ref int CptCol, int CptLigne, string Index = "1")
        {
            // Version-aware variant of GetOidTable that also treats a numeric Index as the first
            // row. Rows run from startcol to CptLigne, so fewer OIDs are requested when Index is
            // above 1. After a successful multi-get, TabRes is replaced by a smaller grid indexed
            // from row 1, and each cell takes its OID from the reply rather than from the request.
            bool Retval = true;
            int i;
            int j;
            int debug;
            int startcol;
            int endcol;
            Oid RacineDeLaTable = new Oid(Oid);
            string[] Valeurs;
            string Valeur;
            string[] TabOID;
            VbCollection Resultat = new VbCollection();

            _hostaddress = Host;
            Oid RacineRecup = new Oid();
            RacineRecup = RacineDeLaTable;
            RacineRecup.Add(Index);
            Valeurs = GetAllExtCptCol(RacineRecup);
            // A non-numeric Index still serves as the walk suffix above, but the rows start at 1.
            // For example, Index "3" with CptLigne 5 requests rows 3, 4 and 5 for each group.
            if (!Int32.TryParse(Index, out startcol))
            {
                startcol = 1;
            }
            if (Valeurs != null)
            {
                CptCol = Valeurs.Length;
                if (CptCol > 0)
                {
                    // The size is rows × groups. With Index "3", CptLigne 5 and CptCol 2 that is 3
                    // × 2 = 6 OIDs, written in column-major order through the running counter
                    // debug.
                    TabOID = new string[((CptLigne - startcol + 1) * CptCol - 1) + 1];
                    TabRes = new TableSnmp[CptLigne + 1, CptCol + 1];
                    debug = 0;
                    for (i = 1; i <= CptCol; i++)
                    {
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = startcol; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[debug] = S.ToString();
                            TabRes[j, i].Oid = S.ToString();
                            debug = debug + 1;
                        }
                    }

                    // Remplacement des valeurs

                    Resultat = GetMultipleSnmp(_hostaddress, TabOID);

                    // Affichage des valeurs

                    if (Resultat != null)
                    {
                        // The replacement grid has CptLigne - startcol + 2 rows, so the refill can
                        // index rows from 1. In the example above it is 4 by 3, and grid row 1
                        // holds the reply for row 3. The grid built before the request is
                        // discarded here.
                        TabRes = new TableSnmp[CptLigne - startcol + 1 + 1, CptCol + 1];
                        j = 1;
                        i = 1;
                        foreach (Vb v in Resultat)
                        {
                            TabRes[j, i].Oid = v.Oid.ToString().Trim();
                            TabRes[j, i].Value = v.Value.ToString().Trim();
                            j++;
                            if (j > CptLigne - startcol + 1)
                            {
                                // The break stops the fill once the last row of the last group is
                                // written, so i never goes past CptCol even if the reply has more
                                // bindings.
                                if (i >= CptCol)
                                {
                                    break;
                                }
                                i++;
                                j = 1;
                            }
                        }
                        Retval = true;
                    }
                }
            }
            return Retval;
        }


        public bool GetAssocTable(string Host, string Oid, ref string[,] TabRes, ref int CptCol, int CptLigne, string Index = "1")
        {
            // Same SimpleSnmp version 2 request and column-major fill as GetQuickTable, except
            // that cell values are stored without trimming.
            bool Retval = true;
            int i;
            int j;
            Oid RacineDeLaTable = new Oid(Oid);
            String[] Valeurs;
            string Valeur;
            string[] TabOID;
            Dictionary<Oid, AsnType> Resultat;
            SimpleSnmp Snmp = new SimpleSnmp(Host, Comunity_Read);
            if (!Snmp.Valid)
            {
                return false;
            }
            Snmp.Timeout = Timeout;
            Snmp.Retry = Retry;
            Oid RacineRecup = new Oid();
            RacineRecup = RacineDeLaTable;
            RacineRecup.Add(Index);
            Valeurs = GetExtCptCol(RacineRecup, Snmp);
            if (Valeurs != null)
            {
                CptCol = Valeurs.Length;
                if (CptCol > 0)
                {
                    TabOID = new string[((CptLigne * CptCol) - 1) + 1];
                    for (i = 1; i <= CptCol; i++)
                    {
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = 1; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[(((i - 1) * CptLigne) + j) - 1] = S.ToString();
                        }
                    }

                    // Remplacement des valeurs

                    Resultat = Snmp.Get(SnmpVersion.Ver2, TabOID);

                    // Affichage des valeurs

                    if (Resultat != null)
                    {
                        TabRes = new string[CptLigne + 1, CptCol + 1];
                        j = 1;
                        i = 1;
                        foreach (KeyValuePair<Oid, AsnType> v in Resultat)
                        {
                            TabRes[j, i] = v.Value.ToString();
                            j++;
                            if (j > CptLigne)
                            {
                                i++;
                                j = 1;
                            }
                        }
                    }
                }
            }
            return Retval;
        }

        public bool GetAllAssocTable(string Host, string Oid, ref string[,] TabRes, ref int CptCol, int CptLigne, string Index = "1")
        {
            // Same as GetAssocTable, but it uses GetAllExtCptCol and GetMultipleSnmp, so it
            // follows Version and the version 3 credentials and reads the host from _hostaddress,
            // which it sets first. Values are trimmed, and a null multi-get leaves TabRes
            // unchanged with a true return.
            bool Retval = true;
            int i;
            int j;
            Oid RacineDeLaTable = new Oid(Oid);
            String[] Valeurs;
            string Valeur;
            string[] TabOID;
            VbCollection Resultat = new VbCollection();
            _hostaddress = Host;
            Oid RacineRecup = new Oid();
            RacineRecup = RacineDeLaTable;
            RacineRecup.Add(Index);
            Valeurs = GetAllExtCptCol(RacineRecup);
            if (Valeurs != null)
            {
                CptCol = Valeurs.Length;
                if (CptCol > 0)
                {
                    TabOID = new string[((CptLigne * CptCol) - 1) + 1];
                    for (i = 1; i <= CptCol; i++)
                    {
                        Valeur = TraiteIndex(Valeurs[i - 1]);
                        for (j = 1; j <= CptLigne; j++)
                        {
                            StringBuilder S = new StringBuilder(Oid);
                            S.Append(".");
                            S.Append(j.ToString());
                            S.Append(".");
                            S.Append(Valeur);
                            TabOID[(((i - 1) * CptLigne) + j) - 1] = S.ToString();
                        }
                    }

                    // Remplacement des valeurs

                    Resultat = GetMultipleSnmp(_hostaddress, TabOID);

                    // Affichage des valeurs

                    if (Resultat != null)
                    {
                        TabRes = new string[CptLigne + 1, CptCol + 1];
                        j = 1;
                        i = 1;
                        foreach (Vb v in Resultat)
                        {
                            TabRes[j, i] = v.Value.ToString().Trim();
                            j++;
                            if (j > CptLigne)
                            {
                                i++;
                                j = 1;
                            }
                        }
                    }
                }
            }
            return Retval;
        }


        /*************************************
         * Recherche des index de la table SNMP
         * ***********************************/
        private string[] GetCptCol(Oid rootOid, SimpleSnmp snmp)
        {
            // Single-request form of the index search. It reads one GetBulk reply starting at
            // rootOid and keeps the values up to the first OID outside the subtree, so only what
            // fits in that one reply is returned. It returns null when nothing under rootOid is in
            // the reply.
            String[] Valeurs = null;
            int Compteur = 0;
            Dictionary<Oid, AsnType> TabValue;

            TabValue = snmp.GetBulk(new string[] { rootOid.ToString() });
            if (TabValue != null)
            {
                foreach (KeyValuePair<Oid, AsnType> v in TabValue)
                {
                    if (!rootOid.IsRootOf(v.Key))
                    {
                        break;
                    }
                    else
                    {
                        String[] cp = Valeurs;
                        Valeurs = new string[Compteur + 1];
                        if (cp != null)
                        {
                            Array.Copy(cp, Valeurs, Math.Min(Compteur + 1, cp.Length));
                        }
                        Valeurs[Compteur] = v.Value.ToString();
                        Compteur = Compteur + 1;
                    }
                }
            }
            return Valeurs;
        }

        /*************************************
         * Recherche des index de la table SNMP
         * ***********************************/
        private string[] GetExtCptCol(Oid rootOid, SimpleSnmp snmp)
        {
            // SimpleSnmp counterpart of GetAllExtCptCol. It steps with GetNext on the given
            // session, so it always uses version 2 and that session's community, and it returns
            // null when nothing under rootOid is found.
            Dictionary<Oid, AsnType> TabValue;
            String[] Valeurs = null;
            int Compteur = 0;
            string[] TabOID;
            bool Continuer = false;

            TabOID = new string[1];
            TabOID[0] = rootOid.ToString();
            do
            {
                Continuer = false;
                TabValue = snmp.GetNext(SnmpVersion.Ver2, TabOID);
                if (TabValue != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> v in TabValue)
                    {
                        if (rootOid.IsRootOf(v.Key))
                        {
                            String[] cp = Valeurs;
                            Valeurs = new string[Compteur + 1];
                            if (cp != null)
                            {
                                Array.Copy(cp, Valeurs, Math.Min(Compteur + 1, cp.Length));
                            }
                            Valeurs[Compteur] = v.Value.ToString();
                            Compteur = Compteur + 1;
                            TabOID[0] = v.Key.ToString();
                            Continuer = true;
                        }
                        else
                        {
                            Continuer = false;
                            break;
                        }
                    }
                }
            } while (Continuer);

            return Valeurs;
        }

        private string TraiteIndex(string Index)
        {
            // Turns an index value into an OID suffix. Integer text passes through. Any other text
            // becomes its length followed by each character's UTF-16 code, as SNMP encodes
            // string-valued indexes. For example, "ab" becomes "2.97.98" and "42" stays "42". An
            // empty string fails TryParse and becomes "0".
            int i;
            int j;
            string Retval;
            int ValeurTest;

            if (Int32.TryParse(Index, out ValeurTest))
            {
                Retval = Index;
            }
            else
            {
                j = Index.Length;
                StringBuilder S = new StringBuilder(j.ToString());
                char[] TabCaractere;
                TabCaractere = Index.ToCharArray();
                for (i = 0; i <= j - 1; i++)
                {
                    S.Append(".");
                    S.Append(Convert.ToInt32(TabCaractere[i]));
                }
                Retval = S.ToString();
            }
            return Retval;
        }

        public string InstanceToString(uint[] instance)
        {
            // Joins identifiers with dots and no leading dot. {5, 1} gives "5.1", {7} gives "7",
            // and an empty array gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (uint val in instance)
            {
                if (sb.Length == 0)
                {
                    sb.Append(val);
                }
                else
                {
                    sb.AppendFormat(".{0}", val);
                }
            }
            return sb.ToString();
        }

        // File Transfert from server to device
        // Upload/Download methods
        /*****************************************
         * Upload
         * ***************************************/
        public bool Upload(string Host, string LocalFile)
        {
            //Variable declaration
            bool bRetval = false;
            // Sends a local file to the device as a Config transfer and returns true only when the
            // final chunk is accepted. Failures while reading the file return false before any
            // event or SNMP traffic. This local BlockSize hides the property and is replaced by
            // the device's size reply.
            int BlockSize = this.BlockSize;
            int ByteTotal;
            int ByteSend = 0;
            int subid = 0;
            int ReceiveSize;
            byte[] Buffer = null;
            MD5 md5Hasher;
            byte[] hashed;
            string strHash = "";
            Stream MyStream;
            BinaryReader Fichier = null;

            // read the config file
            try
            {
                // The file is opened once only to hash it and then closed. It is reopened below
                // for the chunk reads, so hashing does not disturb the read position.
                FileStream chk = System.IO.File.OpenRead(LocalFile);

                chk.Position = 0;

                md5Hasher = MD5.Create();
                hashed = md5Hasher.ComputeHash(chk);
                // The MD5 is sent to the device as lowercase hex text built by PrintByteArray.
                strHash = PrintByteArray(hashed);

                chk.Close();

                MyStream = System.IO.File.Open(LocalFile, FileMode.Open);
                Fichier = new System.IO.BinaryReader(MyStream);

                FileInfo f_info = new FileInfo(LocalFile);
                // Convert.ToInt32 throws for files longer than int.MaxValue bytes. The catch below
                // then closes the reader if it was created and returns false.
                ByteTotal = Convert.ToInt32(f_info.Length);

                Connected?.Invoke(ByteTotal);
            }
            catch (Exception)
            {
                Fichier?.Close();
                return bRetval;
            }

            // A readable session object is required before anything else. Without it the method
            // raises TransferFailed, closes the file and returns false.
            if (GetSnmp(Host, OID_TRANSFERT_SESSION))
            {

                GetSnmp(Host, OID_TRANSFERT_SIZE);
                // The device's size reply sets the chunk length. If it is 0, ReadBytes returns an
                // empty array, so the first accepted poll sends an empty chunk and ends the
                // transfer as finished.
                BlockSize = Convert.ToInt32(Result[0].Value.ToString());
                Vb vbBlockSize = new Vb(new Oid(OID_TRANSFERT_ACTION), new Integer32((int)TRANSFERT_ACTION.Upload));
                // The action, type and hash are written in that order. Their return values are not
                // consulted, so the polling loop starts after all three writes whatever they
                // return.
                SetSnmp(Host, vbBlockSize);

                Vb vbType = new Vb(new Oid(OID_TRANSFERT_TYPE), new Integer32((int)TRANSFERT_TYPE.Config));
                SetSnmp(Host, vbType);

                Vb vbHash = new Vb(new Oid(OID_TRANSFERT_HASH), new OctetString(strHash));
                SetSnmp(Host, vbHash);

                while (true)
                {

                    //Read File
                    try
                    {
                        // The block is read before the result is polled. If the poll returns
                        // neither 1 nor 3, the block is kept and sent on a later poll.
                        if (Buffer == null)
                        {
                            Buffer = Fichier.ReadBytes(BlockSize);
                        }
                        ReceiveSize = Buffer.Length;

                        // A failed result read ends the transfer. Value 1 lets the next packet
                        // number and chunk go out, and 3 ends the transfer as failed. Any other
                        // value sends nothing, and the loop polls again after the short sleep.
                        if (!GetSnmp(Host, OID_TRANSFERT_RESULT))
                        {
                            TransferFailed?.Invoke(Error.Description);
                            break;
                        }
                        else
                        {
                            if (Convert.ToInt32(Result[0].Value.ToString()) == 1)
                            {
                                // The packet number is written before its chunk. It starts at 0
                                // and increases by one for each chunk sent.
                                Vb vbPacket = new Vb(new Oid(OID_TRANSFERT_PACKET), new Integer32(subid));
                                if (!SetSnmp(Host, vbPacket))
                                {
                                    TransferFailed?.Invoke(Error.Description);
                                    break;
                                }

                                Vb vbChunck = new Vb(new Oid(OID_TRANSFERT_CHUNCK), new OctetString(Buffer));
                                // Clearing Buffer makes the next pass read a fresh block. The
                                // block is cleared as soon as its packet number has been accepted,
                                // before the chunk write is attempted.
                                Buffer = null;
                                // Completion rule: a block shorter than BlockSize is the last one.
                                // If the file length is an exact multiple of BlockSize, an extra
                                // empty block ends the transfer. For example, with BlockSize 1400,
                                // a 3000-byte file goes as 1400, 1400 and 200 bytes, while a
                                // 2800-byte file goes as 1400, 1400 and then an empty chunk.
                                if (ReceiveSize == 0)
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        TransferFinished?.Invoke();
                                        bRetval = true;
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                    }
                                    break;
                                }
                                else if (ReceiveSize < BlockSize)
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        TransferFinished?.Invoke();
                                        bRetval = true;
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                    }
                                    break;
                                }
                                else
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        ByteSend = ByteSend + ReceiveSize;
                                        // Progress is reported only for full chunks. The final
                                        // short or empty chunk is followed by TransferFinished
                                        // instead.
                                        Transferring?.Invoke(ByteSend, ByteTotal);
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                        break;
                                    }
                                }
                                vbChunck = null;
                                vbPacket = null;
                                subid = subid + 1;
                            }
                            else if (Convert.ToInt32(Result[0].Value.ToString()) == 3)
                            {
                                // The reader is closed here and again after the loop. Closing a
                                // BinaryReader twice is allowed.
                                TransferFailed?.Invoke("Transfert échoué : fileTransfertResult = nok");
                                // Read error
                                Fichier.Close();
                                break;
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        TransferFailed?.Invoke(E.Message);
                        Fichier.Close();
                        break;
                    }
                    // The 3 ms pause spaces out the result polls while the device answers with a
                    // value other than 1 or 3.
                    System.Threading.Thread.Sleep(3);
                }
            }
            else
            {
                TransferFailed?.Invoke("Session unvalaible");
            }

            Fichier.Close();

            return bRetval;
        }

        /*****************************************
         * Upload
         * ***************************************/
        public bool Upload(string Host, byte[] Data, int Size)
        {
            //Variable declaration
            bool bRetval = false;
            // Same chunked Config transfer as the file overload, but the source is the first Size
            // bytes of Data. Size is also the total passed to Connected and used by Transferring.
            int BlockSize = this.BlockSize;
            int ByteTotal;
            int ByteSend = 0;
            int subid = 0;
            int ReceiveSize;
            byte[] Buffer = null;
            MD5 md5Hasher;
            byte[] hashed;
            string strHash = "";
            BinaryReader Fichier = null;

            // read the config file
            try
            {
                MemoryStream Stream = new MemoryStream(Data);
                // A MemoryStream over an existing array cannot grow. SetLength with a Size larger
                // than Data.Length therefore throws, and the catch returns false. A smaller Size
                // shortens the stream, so only those bytes are hashed and sent.
                Stream.SetLength(Size);

                md5Hasher = MD5.Create();
                hashed = md5Hasher.ComputeHash(Stream);
                strHash = PrintByteArray(hashed);

                // Hashing leaves the stream at its end, so it is rewound before the reader is
                // created. Without this step the first ReadBytes would return nothing, and the
                // transfer would end at once with an empty chunk.
                Stream.Position = 0;
                Fichier = new BinaryReader(Stream);

                ByteTotal = Size;
                Connected?.Invoke(ByteTotal);
            }
            catch (Exception)
            {
                Fichier?.Close();
                return bRetval;
            }

            if (GetSnmp(Host, OID_TRANSFERT_SESSION))
            {
                GetSnmp(Host, OID_TRANSFERT_SIZE);
                BlockSize = Convert.ToInt32(Result[0].Value.ToString());
                Vb vbBlockSize = new Vb(new Oid(OID_TRANSFERT_ACTION), new Integer32((int)TRANSFERT_ACTION.Upload));
                SetSnmp(Host, vbBlockSize);

                Vb vbType = new Vb(new Oid(OID_TRANSFERT_TYPE), new Integer32((int)TRANSFERT_TYPE.Config));
                SetSnmp(Host, vbType);

                Vb vbHash = new Vb(new Oid(OID_TRANSFERT_HASH), new OctetString(strHash));
                SetSnmp(Host, vbHash);

                while (true)
                {
                    //Read File
                    try
                    {
                        if (Buffer == null)
                        {
                            // A block read here stays in Buffer until a poll returns 1 and its
                            // packet number is accepted. Polls with other values reuse it.
                            Buffer = Fichier.ReadBytes(BlockSize);
                        }
                        ReceiveSize = Buffer.Length;

                        if (!GetSnmp(Host, OID_TRANSFERT_RESULT))
                        {
                            TransferFailed?.Invoke(Error.Description);
                            break;
                        }
                        else
                        {
                            if (Convert.ToInt32(Result[0].Value.ToString()) == 1)
                            {
                                Vb vbPacket = new Vb(new Oid(OID_TRANSFERT_PACKET), new Integer32(subid));
                                if (!SetSnmp(Host, vbPacket))
                                {
                                    TransferFailed?.Invoke(Error.Description);
                                    break;
                                }

                                Vb vbChunck = new Vb(new Oid(OID_TRANSFERT_CHUNCK), new OctetString(Buffer));
                                Buffer = null;
                                // Ends on an empty or short block. A Size that is an exact
                                // multiple of BlockSize ends with an extra empty chunk.
                                if (ReceiveSize == 0)
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        TransferFinished?.Invoke();
                                        bRetval = true;
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                    }
                                    break;
                                }
                                else if (ReceiveSize < BlockSize)
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        TransferFinished?.Invoke();
                                        bRetval = true;
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                    }
                                    break;
                                }
                                else
                                {
                                    if (SetSnmp(Host, vbChunck))
                                    {
                                        ByteSend = ByteSend + ReceiveSize;
                                        Transferring?.Invoke(ByteSend, ByteTotal);
                                    }
                                    else
                                    {
                                        TransferFailed?.Invoke(Error.Description);
                                        break;
                                    }
                                }
                                vbChunck = null;
                                vbPacket = null;
                                subid = subid + 1;
                            }
                            else if (Convert.ToInt32(Result[0].Value.ToString()) == 3)
                            {
                                TransferFailed?.Invoke("Transfert échoué : fileTransfertResult = nok");
                                // Read error
                                Fichier.Close();
                                break;
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        TransferFailed?.Invoke(E.Message);
                        Fichier.Close();
                        break;
                    }
                    System.Threading.Thread.Sleep(3);
                }
            }
            else
            {
                TransferFailed?.Invoke("Session unvalaible");
            }

            Fichier.Close();

            return bRetval;
        }

        /*****************************************
         * Download
         * ***************************************/
        public bool Download(string Host, ref byte[] ReceiveData, ref string strHash)
        {
            // Pulls a Config from the device. It reads the device's hash, then reads packet number
            // and chunk repeatedly until a packet-number read fails, which is treated as the end
            // of data. It decodes the collected hex text into ReceiveData and succeeds only if the
            // MD5 of that data matches the device hash. Exceptions are written to the console and
            // give false.
            bool bRetval = false;
            int BlockSize = this.BlockSize;
            int chunckCount = 0;
            StringBuilder builder = new StringBuilder();
            bool bTimeout = false;
            int ValueReceive = 0;
            // Fixed total passed to Connected and Transferring. It is not measured from the
            // device, so the progress values can go past it.
            int ByteTotal = 14000;
            MD5 md5Hasher;
            byte[] hashed;
            string strHashReceive = "";

            try
            {
                if (GetSnmp(Host, OID_TRANSFERT_SESSION))
                {
                    GetSnmp(Host, OID_TRANSFERT_SIZE);
                    // In this direction BlockSize only scales the progress count. Chunks are
                    // appended whatever their actual length.
                    BlockSize = Convert.ToInt32(Result[0].Value.ToString());

                    Vb vbTransfAct = new Vb(new Oid(OID_TRANSFERT_ACTION), new Integer32((int)TRANSFERT_ACTION.Download));
                    // The action write is checked here. If it fails, TransferFailed receives
                    // "Access Failed" and the method returns false before the type is written.
                    if (!SetSnmp(Host, vbTransfAct))
                    {
                        TransferFailed?.Invoke("Access Failed");
                        return false;
                    }

                    Vb vbTransfTyp = new Vb(new Oid(OID_TRANSFERT_TYPE), new Integer32((int)TRANSFERT_TYPE.Config));
                    SetSnmp(Host, vbTransfTyp);

                    Vb vbTransfHash = new Vb(new Oid(OID_TRANSFERT_HASH), new OctetString(strHashReceive));
                    GetSnmp(Host, OID_TRANSFERT_HASH);
                    // The device's hash text is the reference the decoded data must match. It is
                    // copied into strHash only after the check succeeds.
                    strHashReceive = Result[0].Value.ToString();

                    Connected?.Invoke(ByteTotal);

                    // Read cas of error
                    while (true)
                    {
                        //Read "chunck"
                        try
                        {
                            // A failed packet-number read sets bTimeout, the flag that allows
                            // decoding after the loop. A failed chunk read or an exception ends
                            // the loop without it.
                            if (!GetSnmp(Host, OID_TRANSFERT_PACKET))
                            {
                                bTimeout = true;
                                break;
                            }

                            chunckCount = Convert.ToInt32(Result[0].Value.ToString());
                            if (!GetSnmp(Host, OID_TRANSFERT_CHUNCK))
                            {
                                TransferFailed?.Invoke(Error.Description);
                                break;
                            }
                            else
                            {
                                // Spaces are removed so that the code below can parse the
                                // collected text two characters at a time as hex.
                                builder.Append(Result[0].Value.ToString().Replace(" ", ""));
                            }
                            // Progress grows by BlockSize per chunk, not by the number of bytes
                            // received.
                            ValueReceive = ValueReceive + BlockSize;
                            Transferring?.Invoke(ValueReceive, ByteTotal);
                        }
                        catch (Exception ex)
                        {
                            TransferFailed?.Invoke(ex.Message);
                            break;
                        }
                        System.Threading.Thread.Sleep(3);
                    }

                    if (bTimeout && builder.Length > 0)
                    {
                        //Convert octect string to byte array for decrypt and write
                        int len = builder.Length;
                        // Decoding runs only after the end-of-data signal and only when some text
                        // was collected. Two hex characters make one byte, and an odd trailing
                        // character is dropped. For example, "0a1b" gives the 2 bytes 0x0A and
                        // 0x1B. A non-hex pair throws FormatException into the outer catch.
                        int bytes = len / 2;

                        ReceiveData = new byte[bytes - 1 + 1];
                        string sTmp = builder.ToString();
                        int j;
                        for (j = 0; j <= bytes - 1; j++)
                        {
                            ReceiveData[j] = Convert.ToByte(sTmp.Substring(j * 2, 2), 16);
                        }

                        md5Hasher = MD5.Create();
                        hashed = md5Hasher.ComputeHash(ReceiveData);
                        // The comparison is exact and case-sensitive, against the lowercase hex
                        // produced by PrintByteArray. On a mismatch ReceiveData keeps the decoded
                        // bytes, but the method returns false.
                        if (strHashReceive == PrintByteArray(hashed))
                        {
                            strHash = strHashReceive;
                            TransferFinished?.Invoke();
                            bRetval = true;
                        }
                        else
                        {
                            TransferFailed?.Invoke("Error hash");
                        }
                    }

                }
                else
                {
                    TransferFailed?.Invoke("Session unvalaible");
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are only written to the console. No failure event is raised for them,
                // and the method returns false.
                Console.WriteLine(Ex.Message);
            }
            return bRetval;
        }

        /* Démarre la reception des traps SNMP
		 * Retourne true si l'ouverture du port UDP 162 a réussi et false dans le cas contraire
		 */
        public bool InitializeReceiver()
        {
            // Starts listening for traps. Any running receiver is stopped first, then a UDP socket
            // is bound to port 162 on all IPv4 addresses and the first asynchronous receive is
            // registered. Each failure records Error, closes and clears the socket, and returns
            // false. Binding fails if another listener holds the port, and on many systems it
            // needs elevated rights.
            if ((_socket != null))
            {
                StopReceiver();
            }

            try
            {
                //create the socket
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
            catch (Exception ex)
            {
                Error.Status = true;
                Error.Description = string.Format("SNMP trap receiver socket initialization failed with error: " + ex.Message, new object[] { });
                _socket = null;
                return false;
            }

            try
            {
                EndPoint ep = new IPEndPoint(IPAddress.Any, 162);
                _socket.Bind(ep);
            }
            catch (Exception ex)
            {
                Error.Status = true;
                Error.Description = string.Format("SNMP trap receiver initialization failed with error: " + ex.Message, new object[] { });
                _socket.Close();
                _socket = null;
                return false;
            }

            if (!RegisterReceiveOperation())
            {
                return false;
            }

            return true;

        }

        // Stops the SNMP trap receiver object from receiving. It also releases the resources it acquired for receiving.
        public void StopReceiver()
        {
            // Closing the socket completes any pending receive with an exception. Because _socket
            // is null by then, the callback neither reports the exception nor re-registers, and
            // the receive loop ends.
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }

        }


        // Register callback function to be executed when a packet arrives on the socket
        public bool RegisterReceiveOperation()
        {
            // Posts one asynchronous receive. ReceiveCallback calls this method again after each
            // datagram, so one receive at a time uses _inbuffer and _peerIP. Without a socket it
            // returns false, and if posting fails it closes the socket.
            if (_socket == null)
            {
                return false;
            }

            try
            {
                //Create endpoint that will hold the parameters of the caller. The parameters will be
                //filled out when a packet is received.
                _peerIP = new IPEndPoint(IPAddress.Any, 0);
                // 65537 bytes exceeds the largest possible UDP payload, so no datagram is cut
                // short by the buffer.
                _inbuffer = new byte[65536 + 1];

                // Register the callback for receiving.
                _socket.BeginReceiveFrom(_inbuffer, 0, _inbuffer.Length, SocketFlags.None, ref _peerIP, new AsyncCallback(ReceiveCallback), _socket);
            }
            catch (Exception ex)
            {
                Error.Status = true;
                Error.Description = string.Format("Registering receive operation failed with message: " + ex.Message, new object[] { });
                _socket.Close();
                _socket = null;
                return false;
            }

            return true;

        }

        // Callback function executed when a packet arrives.
        // This function checks the pdu type and calls the appropriate callback function
        // and informs the parent Snmp object.
        public void ReceiveCallback(IAsyncResult result)
        {
            //Packet received, find out from which peer
            Socket s = (Socket)result.AsyncState;
            // Handles one datagram. EndReceiveFrom fills _peerIP with the sender, and the SNMP
            // version is read from the raw bytes. Version 1 traps and version 2 traps or informs
            // are decoded and raised as EventTrap messages, and other versions are ignored. The
            // method runs on a thread-pool thread, so EventTrap handlers run there too.
            _peerIP = new IPEndPoint(IPAddress.Any, 0);
            int inlen;
            try
            {
                inlen = s.EndReceiveFrom(result, ref _peerIP);
            }
            catch (Exception ex)
            {
                if ((_socket != null))
                {
                    PostAsyncMessage("Receive operation failed with message: " + ex.Message, null);
                }
                // An inlen of -1 skips parsing. If the socket is still open, the receive is
                // registered again below, so one failed receive does not stop the loop.
                inlen = -1;
            }

            //Check protocol version int
            if ((_socket != null))
            {
                // Empty datagrams and failed receives skip parsing. When _socket is null because
                // StopReceiver ran, this whole block, including the re-registration, is skipped.
                if (inlen > 0)
                {
                    // check version
                    int ver = SnmpPacket.GetProtocolVersion(_inbuffer, inlen);

                    if (ver == (int)SnmpVersion.Ver1)
                    {
                        // Parse SNMP Version 1 TRAP packet
                        SnmpV1TrapPacket trap = new SnmpV1TrapPacket();
                        try
                        {
                            trap.decode(_inbuffer, inlen);
                        }
                        catch (Exception ex)
                        {
                            // A version 1 decode failure is still reported, with whatever bindings
                            // the partly decoded packet holds, and the trap is then dropped.
                            PostAsyncMessage("Error parsing Snmpv1 Trap: " + ex.Message, trap.Pdu.VbList);
                            trap = null;
                        }

                        if (trap != null)
                        {

                            PostAsyncMessage(string.Format("------------ Snmpv1 TRAP from {0} ------------ ",
                                _peerIP.ToString()), trap.Pdu.VbList);
                        }
                    }
                    else if (ver == (int)SnmpVersion.Ver2)
                    {
                        SnmpV2Packet pkt = new SnmpV2Packet();
                        try
                        {
                            pkt.decode(_inbuffer, inlen);
                        }
                        catch (Exception)
                        {
                            // Version 2 decode failures are dropped without any message.
                            pkt = null;
                        }

                        if (pkt != null && pkt.Pdu.Type == PduType.V2Trap)
                        {
                            PostAsyncMessage(string.Format(
                                "------------ Snmpv2 TRAP from {0} ------------", _peerIP.ToString()),
                                pkt.Pdu.VbList);
                        }
                        else if (pkt != null && pkt.Pdu.Type == PduType.Inform)
                        {
                            PostAsyncMessage(string.Format(
                                "------------ Snmpv2 INFORM from {0} ------------", _peerIP.ToString()),
                                pkt.Pdu.VbList);
                        }
                        else if (pkt != null)
                        {
                            // A version 2 PDU that is neither a trap nor an inform is reported as
                            // invalid and nulled, so no response is sent for it.
                            PostAsyncMessage(string.Format("Invalid Snmpv2 packet from {0}", _peerIP.ToString()),
                                pkt.Pdu.VbList);
                            pkt = null;
                        }

                        // send back response to INFORM
                        if ((pkt != null) && pkt.Pdu.Type != PduType.V2Trap)
                        {
                            // An inform expects an acknowledgement, so a response PDU is built
                            // from it and sent back to the sender's endpoint. Traps get no reply.
                            SnmpV2Packet resp = pkt.BuildInformResponse();
                            byte[] respBuffer = resp.encode();
                            _socket.SendTo(respBuffer, _peerIP);
                        }
                    }
                }
                // Re-arms the receive for the next datagram. This call is what keeps the receive
                // loop going after the first registration.
                RegisterReceiveOperation();
            }

        }

        // Calls the user supplied delegate to "post"
        // a Trap or Inform message back to the main control and displays it
        protected void PostAsyncMessage(string msg, VbCollection OidList)
        {
            // Wraps the text and bindings in TrapEventArgs and raises EventTrap on the current
            // thread. OidList is null when a receive fails, and with no subscriber the message is
            // dropped.
            TrapEventArgs ea = new TrapEventArgs(msg, OidList);
            EventTrap?.Invoke(this, ea);
        }

        /// <summary>
        /// Transfer progress events. Connected carries the total before the chunk loop,
        /// Transferring carries the running and total byte counts, TransferFailed carries a
        /// message, and TransferFinished marks an accepted end.
        /// </summary>
        public delegate void ConnectedHandler(int BytesTotal);

        public event ConnectedHandler Connected;

        public delegate void TransferringHandler(int BytesTransferred, int BytesTotal);

        public event TransferringHandler Transferring;

        public delegate void TransferFailedHandler(string ErrorMessage);

        public event TransferFailedHandler TransferFailed;

        public delegate void TransferFinishedHandler();

        public event TransferFinishedHandler TransferFinished;

        /// <summary>
        /// Raised from ReceiveCallback through PostAsyncMessage with a header or error text and the
        /// bindings of the packet.
        /// </summary>
        public delegate void EventTrapEventHandler(object E, TrapEventArgs Args);

        public event EventTrapEventHandler EventTrap;

        public delegate void PostAsyncMessageDelegate(string msg, VbCollection OidList);

        public string PrintByteArray(byte[] array)
        {

            // Renders bytes as hex, two uppercase digits each through X2, then lowercases the
            // whole string. For example, {0xAB, 0x01} gives "ab01", and an empty array gives an
            // empty string. Upload and Download both use it for their MD5 strings, so both
            // directions share one hash format.
            string it = "";
            int i;
            for (i = 0; i <= array.Length - 1; i++)
            {
                it += array[i].ToString("X2");
            }
            return it.ToLower();
        }
    }
}
