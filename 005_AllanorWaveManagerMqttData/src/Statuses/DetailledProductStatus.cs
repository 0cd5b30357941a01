/*
 * Turns a GenericProductStatus, whose Data holds raw JSON objects, into typed status lists. The
 * constructor copies ProductId and MessageOrder and then walks Data once. For each object it reads
 * the integer Type field and hands the object to the matching Parse method. Each Parse method
 * deserializes through TryDeserialize and adds the result to its list on success, or prints the
 * error to the console. Roaming and syslog records are post-processed before they are stored.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class DetailledProductStatus
    {
        #region Properties

        public string? ProductId { get; set; }
        public int MessageOrder { get; set; }
        /// <summary>
        /// All ten lists start empty, so a status type that never arrives gives an empty list
        /// rather than null.
        /// </summary>
        public List<BandwidthStatus> BandwidthStatuses { get; set; } = [];
        public List<WirelessStatus> WirelessStatuses { get; set; } = [];
        public List<RoamingStatus> RoamingStatuses { get; set; } = [];
        public List<AssociationStatus> AssociationStatuses { get; set; } = [];
        public List<MeshLinkStatus> MeshLinkStatuses { get; set; } = [];
        public List<GNSSStatus> GnssStatuses { get; set; } = [];
        public List<CellularStatus> CellularStatuses { get; set; } = [];
        public List<SystemStatus> SystemStatuses { get; set; } = [];
        public List<NetworkStatus> NetworkStatuses { get; set; } = [];
        public List<SyslogStatus> SyslogStatuses { get; set; } = [];
        #endregion

        #region Constructors

        /// <summary>
        /// Property initializers run before this body, so the lists already exist when
        /// DeserializeGenericStatus adds to them. Records of one type keep the order they had in
        /// Data.
        /// </summary>
        public DetailledProductStatus(GenericProductStatus genericProductStatus)
        {
            ProductId = genericProductStatus.ProductId;
            MessageOrder = genericProductStatus.MessageOrder;
            DeserializeGenericStatus(genericProductStatus.Data);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Loop in generic statuses to call for each of it specialized deserialization method via text inspection
        /// </summary>
        /// <param name="genericStatus">given generic status</param>
        private void DeserializeGenericStatus(List<JsonObject> genericStatus)
        {
            foreach (var jsonObject in genericStatus)
            {
                // Double trying diminutes the danger of breaking the loop
                try
                {
                    // A missing or null Type gives 0, and the int is cast without a range check,
                    // so an unlisted number reaches the default branch. A Type that cannot be read
                    // as an int makes GetValue throw, and the catch then drops only this object.
                    EStatusType statusType = (EStatusType)(jsonObject["Type"]?.GetValue<int>() ?? 0);
                    // Dispatch happens only through this switch, so a status type without a case
                    // here is never stored.
                    switch (statusType)
                    {
                        case EStatusType.BandwidthStatus:
                            ParseBandwidthStatus(jsonObject);
                            break;
                        case EStatusType.WirelessStatus:
                            ParseWirelessStatus(jsonObject);
                            break;
                        case EStatusType.RoamingStatus:
                            ParseRoamingStatus(jsonObject);
                            break;
                        case EStatusType.AssociationStatus:
                            ParseAssociationStatus(jsonObject);
                            break;
                        case EStatusType.MeshLinkStatus:
                            ParseMeshLinkStatus(jsonObject);
                            break;
                        case EStatusType.GNSSStatus:
                            ParseGnssStatus(jsonObject);
                            break;
                        case EStatusType.CellularStatus:
                            ParseCellularStatus(jsonObject);
                            break;
                        case EStatusType.SystemStatus:
                            ParseSystemStatus(jsonObject);
                            break;
                        case EStatusType.NetworkStatus:
                            ParseNetworkStatus(jsonObject);
                            break;
                        case EStatusType.NetworkDiscoveryStatus:
                            ParseNetworkDiscoveryStatus(jsonObject);
                            break;
                        case EStatusType.SyslogStatus:
                            ParseSyslogStatus(jsonObject);
                            break;
                        // UnknownStatus and any unlisted value are skipped without logging.
                        case EStatusType.UnknownStatus:
                        default:
                            break; ;
                    }
                }
                catch (Exception)
                {
                    // Its better to miss a line than to crash the company
                }
            }
        }

        /// <summary>
        /// The deconstructed tuple gives a success flag, the typed object and an error text. The
        /// object is stored only on success; on failure the error is printed and the list is left
        /// unchanged. Every other Parse method below follows this pattern.
        /// </summary>
        private void ParseBandwidthStatus(JsonObject jsonObject)
        {
            (bool status, BandwidthStatus bandwidthStatus, string error) = jsonObject.TryDeserialize<BandwidthStatus>();
            if (status)
            {
                BandwidthStatuses.Add(bandwidthStatus);
            }
            else
            {
                // Failures are reported to the console only, so a caller sees just a shorter list.
                Console.WriteLine("Error during parsing bandwidth status, error : " + error);
            }
        }

        private void ParseWirelessStatus(JsonObject jsonObject)
        {
            (bool status, WirelessStatus wirelessStatus, string error) = jsonObject.TryDeserialize<WirelessStatus>();
            if (status)
            {
                WirelessStatuses.Add(wirelessStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing wireless status, error : " + error);
            }
        }

        private void ParseRoamingStatus(JsonObject jsonObject)
        {
            (bool status, RoamingStatus roamingStatus, string error) = jsonObject.TryDeserialize<RoamingStatus>();
            if (status)
            {
                // This call must come before storing, because TopParsedAccessPoints is JsonIgnore
                // and gets filled only here from the raw TopAccessPoints strings.
                roamingStatus.DeductAccessPoints();
                RoamingStatuses.Add(roamingStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing roaming status, error : " + error);
            }
        }

        /// <summary>
        /// Same pattern as the other Parse methods; a failed record is left out of
        /// AssociationStatuses.
        /// </summary>
        private void ParseAssociationStatus(JsonObject jsonObject)
        {
            (bool status, AssociationStatus afficiationStatus, string error) = jsonObject.TryDeserialize<AssociationStatus>();
            if (status)
            {
                AssociationStatuses.Add(afficiationStatus);
            } else
            {
                Console.WriteLine("Error during parsing association status, error : " + error);
            }
        }

        private void ParseMeshLinkStatus(JsonObject jsonObject)
        {
            (bool status, MeshLinkStatus meshStatus, string error) = jsonObject.TryDeserialize<MeshLinkStatus>();
            if (status)
            {
                MeshLinkStatuses.Add(meshStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing mesh link status, error : " + error);
            }
        }

        /// <summary>
        /// IsPositionValid is computed from Latitude, so nothing extra is needed after
        /// deserialization.
        /// </summary>
        private void ParseGnssStatus(JsonObject jsonObject)
        {
            (bool status, GNSSStatus gnssStatus, string error) = jsonObject.TryDeserialize<GNSSStatus>();
            if (status)
            {
                GnssStatuses.Add(gnssStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing GNSS status, error : " + error);
            }
        }

        private void ParseCellularStatus(JsonObject jsonObject)
        {
            (bool status, CellularStatus cellularStatus, string error) = jsonObject.TryDeserialize<CellularStatus>();
            if (status)
            {
                CellularStatuses.Add(cellularStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing cellular status, error : " + error);
            }
        }

        private void ParseSystemStatus(JsonObject jsonObject)
        {
            (bool status, SystemStatus systemStatus, string error) = jsonObject.TryDeserialize<SystemStatus>();
            if (status)
            {
                SystemStatuses.Add(systemStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing system status, error : " + error);
            }
        }

        private void ParseNetworkStatus(JsonObject jsonObject)
        {
            (bool status, NetworkStatus networkStatus, string error) = jsonObject.TryDeserialize<NetworkStatus>();
            if (status)
            {
                NetworkStatuses.Add(networkStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing network status, error : " + error);
            }
        }

        private void ParseNetworkDiscoveryStatus(JsonObject jsonObject)
        {
        }

        private void ParseSyslogStatus(JsonObject jsonObject)
        {
            (bool status, SyslogStatus syslogStatus, string error) = jsonObject.TryDeserialize<SyslogStatus>();
            if (status)
            {
                // Facility, SeverityLevel and TextLog are JsonIgnore and are derived from Message
                // here. Without this call they would keep their type defaults, with TextLog null.
                syslogStatus.DeductSyslog();
                SyslogStatuses.Add(syslogStatus);
            }
            else
            {
                Console.WriteLine("Error during parsing syslog status, error : " + error);
            }
        }
        #endregion
    }
}
