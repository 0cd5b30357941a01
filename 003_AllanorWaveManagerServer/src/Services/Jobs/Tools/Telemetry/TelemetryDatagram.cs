/*
 * Decodes telemetry buffers received from a product into a TelemetryData that builds up across
 * calls. SetBytes hands the buffer to TelemetryTlv.ParseTlv and walks the top-level TLVs. Each
 * Data_Package TLV is decoded into a fresh per-package TelemetryData through the Get* helpers,
 * which switch on the hex tag of every child. A package joins the running total only when it
 * carries product information whose status is neither INITIALIZE nor ERROR. Each decoded timestamp
 * also gets a server-side reception time from a clock offset fixed by the first timestamp seen.
 * Any exception clears both the total and that offset.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    /// <summary>
    /// Telemetry 
    /// </summary>
    public class TelemetryDatagram
    {
        /// <summary>
        /// Holds only the package being decoded. The Parse* helpers write into it, so it is set
        /// only while ParseDataPackageTlv runs, and they depend on being called from there.
        /// </summary>
        private TelemetryData _currentTelemetryData;
        /// <summary>
        /// The accumulated result exposed by TelemetryData. It stays null until a package passes
        /// the status check and is reset to null when a buffer fails to parse.
        /// </summary>
        private TelemetryData _totalTelemetryData;

        /// <summary>
        /// Copied into the total only when the total is first created, so changing it later does
        /// not alter the ProductId of an existing total.
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// The offset added to product timestamps to place them on the server clock. While it is
        /// null, the next timestamp decoded recalibrates it.
        /// </summary>
        public TimeSpan? ProductionAndReceptionTimeSpanDifference { get; set; }

        public TelemetryData TelemetryData => _totalTelemetryData;

        /// <summary>
        /// May be called repeatedly with successive buffers, and each accepted package adds to the
        /// same total. Tag strings that are not valid hex, or that exceed 32 bits, make
        /// Convert.ToUInt32 throw. Those exceptions land in the catch below, together with any
        /// failure in ParseTlv or in the value converters.
        /// </summary>
        public void SetBytes(byte[] telemetryDataBuffer)
        {
            try
            {
                var telemetryTlvs = TelemetryTlv.ParseTlv(telemetryDataBuffer);

                foreach (var telemetryTlv in telemetryTlvs)
                {
                    ParseDataPackageTlv(telemetryTlv);
                }
            }
            catch (Exception ex)
            {
                // Packages merged earlier in this buffer, and in earlier calls, are discarded
                // along with the total. Clearing the offset makes the next decoded timestamp
                // recalibrate the reception clock.
                _totalTelemetryData = null;
                ProductionAndReceptionTimeSpanDifference = null;

                Console.WriteLine("########################### SetBytes exception " + ex.Message);

                //DO NOTHING, IGNORE PACKET
            }
        }

        private void ParseDataPackageTlv(TelemetryTlv dataPackageTelemetryTlv)
        {
            // Top-level TLVs with any other tag are skipped without touching any state.
            var dataPackegeTag = (EStructuredTelemetryTlv)Convert.ToUInt32(dataPackageTelemetryTlv.HexTag, 16);

            if (dataPackegeTag != EStructuredTelemetryTlv.Data_Package)
            {
                return;
            }

            // A new container per package, so the lists built here never mix with a previous
            // package's lists before the merge.
            _currentTelemetryData = new TelemetryData();

            // Child order matters. A later Information child replaces an earlier one, and
            // association and mesh-survey entries replace earlier ones that have the same MAC
            // address.
            foreach (var tlv in dataPackageTelemetryTlv.Childs)
            {
                switch ((EStructuredTelemetryTlv)Convert.ToUInt32(tlv.HexTag, 16))
                {
                    case EStructuredTelemetryTlv.Information:
                        ParseProductInformationTlv(tlv);
                        break;
                    case EStructuredTelemetryTlv.Roaming:
                        ParseRoamingTlv(tlv);
                        break;
                    case EStructuredTelemetryTlv.Gps:
                        ParseGpsTlv(tlv);
                        break;
                    case EStructuredTelemetryTlv.Wireless_State:
                        ParseWirelessSateTlv(tlv);
                        break;
                    case EStructuredTelemetryTlv.Wireless_Association:
                        ParseWirelessAssociationTlv(tlv);
                        break;
                    case EStructuredTelemetryTlv.Wireless_Mesh_Survey:
                        ParseWirelessMeshSurveyTlv(tlv);
                        break;
                    default:
                        {
                            // IGNORED OTHER TAGS
                        }
                        break;
                }
            }

            // A package without an Information child, or with status INITIALIZE or ERROR, is
            // dropped whole, including its GPS and wireless entries.
            if (_currentTelemetryData.TelemetryProductData != null &&
                _currentTelemetryData.TelemetryProductData.Status != (byte)EProductTelemetryStatus.INITIALIZE &&
                _currentTelemetryData.TelemetryProductData.Status != (byte)EProductTelemetryStatus.ERROR)
            {
                AddTelemetryData();
            }

            // Only the container is released. The total may still hold this package's association
            // and mesh-link lists by reference.
            _currentTelemetryData = null;
        }

        private void ParseProductInformationTlv(TelemetryTlv telemetryProductTlv)
        {
            var telemetryProductData = GetTelemetryProductData(telemetryProductTlv);

            _currentTelemetryData.TelemetryProductData = telemetryProductData;
        }

        /// <summary>
        /// Roaming entries use the same decoder as wireless-state and association entries, so they
        /// share the TelemetryFunctionState shape and fill only the fields whose tags they carry.
        /// </summary>
        private void ParseRoamingTlv(TelemetryTlv roamingTelemetryTlv)
        {
            var telemetryFunctionData = GetTelemetryFunctionStateData(roamingTelemetryTlv);

            _currentTelemetryData.TelemetryRoamingDatas.Add(telemetryFunctionData);
        }

        /// <summary>
        /// GPS entries are appended without deduplication, unlike associations and mesh links.
        /// </summary>
        private void ParseGpsTlv(TelemetryTlv gpsTelemetryTlv)
        {
            var telemetryGpsData = GetTelemetryGpsData(gpsTelemetryTlv);

            _currentTelemetryData.TelemetryGpsStates.Add(telemetryGpsData);
        }

        /// <summary>
        /// Wireless-state entries are also appended as they come, so several entries with the same
        /// interface can coexist in one package.
        /// </summary>
        private void ParseWirelessSateTlv(TelemetryTlv telemetryFunctionStateTlv)
        {
            var telemetryFunctionStateData = GetTelemetryFunctionStateData(telemetryFunctionStateTlv);

            _currentTelemetryData.TelemetryFunctionStates.Add(telemetryFunctionStateData);
        }

        private void ParseWirelessAssociationTlv(TelemetryTlv telemetryAssociationTlv)
        {
            var telemetryAssociationData = GetTelemetryFunctionStateData(telemetryAssociationTlv);

            // Forced to true after decoding, which overrides any Connection_State child in the
            // association entry.
            telemetryAssociationData.IsConnected = true;

            // Entries without a MAC address compare as null == null, so they also replace one
            // another. The last entry for each MAC wins within the package.
            _currentTelemetryData.TelemetryAssociations.RemoveAll(tAD => tAD.MACAddress == telemetryAssociationData.MACAddress);

            _currentTelemetryData.TelemetryAssociations.Add(telemetryAssociationData);
        }

        private void ParseWirelessMeshSurveyTlv(TelemetryTlv telemetryMeshLinkTlv)
        {
            var telemetryMeshLinkData = GetTelemetryFunctionMeshLinkData(telemetryMeshLinkTlv);

            // Keyed on the Destination_MAC value. As with associations, the last entry for each
            // destination, a missing one included, wins within the package.
            _currentTelemetryData.TelemetryMeshLinks.RemoveAll(tMLD => tMLD.MACAddress == telemetryMeshLinkData.MACAddress); ;

            _currentTelemetryData.TelemetryMeshLinks.Add(telemetryMeshLinkData);
        }

        /// <summary>
        /// Merge rules differ per field. Example: package 1 brings 2 GPS states and associations A
        /// and B, and package 2 brings 1 GPS state and association C. The total then holds 3 GPS
        /// states and only association C.
        /// </summary>
        private void AddTelemetryData()
        {
            if (_totalTelemetryData == null)
            {
                // Created lazily, so the total stays null until the first accepted package.
                _totalTelemetryData = new TelemetryData();
                _totalTelemetryData.ProductId = ProductId;
            }

            // Last-wins: each accepted package's product data replaces the previous one.
            _totalTelemetryData.TelemetryProductData = _currentTelemetryData.TelemetryProductData;
            // The GPS, wireless-state and roaming histories grow with every accepted package and
            // are never trimmed here.
            _totalTelemetryData.TelemetryGpsStates.AddRange(_currentTelemetryData.TelemetryGpsStates);
            _totalTelemetryData.TelemetryFunctionStates.AddRange(_currentTelemetryData.TelemetryFunctionStates);
            _totalTelemetryData.TelemetryRoamingDatas.AddRange(_currentTelemetryData.TelemetryRoamingDatas);
            // Assigned by reference, so associations and mesh links reflect only the latest
            // accepted package and replace the earlier snapshot.
            _totalTelemetryData.TelemetryAssociations = _currentTelemetryData.TelemetryAssociations;
            _totalTelemetryData.TelemetryMeshLinks = _currentTelemetryData.TelemetryMeshLinks;
        }

        /// <summary>
        /// Unknown child tags are ignored, and a repeated tag keeps its last value. A missing
        /// Status child leaves Status at 0.
        /// </summary>
        private TelemetryProductData GetTelemetryProductData(TelemetryTlv telemetryProductTlv)
        {
            var telemetryProductData = new TelemetryProductData();

            foreach (var tlv in telemetryProductTlv.Childs)
            {
                switch ((EPrimitiveTelemetryTlv)Convert.ToUInt32(tlv.HexTag, 16))
                {
                    case EPrimitiveTelemetryTlv.ProductID:
                        // Colons are removed and letters upper-cased, so "ab:cd:01" becomes
                        // "ABCD01".
                        telemetryProductData.ProductId = System.Text.Encoding.ASCII.GetString(tlv.Value).Replace(":", string.Empty).ToUpper();
                        break;
                    case EPrimitiveTelemetryTlv.Protocol_Version:
                        telemetryProductData.Version = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Status:
                        telemetryProductData.Status = tlv.Value.ToByte();
                        break;


                    default:
                        {
                            // IGNORED OTHER TAGS
                        }
                        break;
                }
            }

            return telemetryProductData;
        }

        /// <summary>
        /// Fields whose tags are absent keep their defaults: 0, null, or DateTime.MinValue for the
        /// two timestamps.
        /// </summary>
        private TelemetryFunctionState GetTelemetryFunctionStateData(TelemetryTlv telemetryFunctionStateTlv)
        {
            var telemetryFunctionStateData = new TelemetryFunctionState();

            foreach (var tlv in telemetryFunctionStateTlv.Childs)
            {
                switch ((EPrimitiveTelemetryTlv)Convert.ToUInt32(tlv.HexTag, 16))
                {
                    // Both time variants set the same fields, so if both appear the later one
                    // wins. Each call to GetReceptionDateTime_Utc may also set the clock offset if
                    // it is still null.
                    case EPrimitiveTelemetryTlv.Time_S:
                        telemetryFunctionStateData.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_S();
                        telemetryFunctionStateData.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryFunctionStateData.ProductionDateTime_Utc);
                        break;
                    case EPrimitiveTelemetryTlv.Time_Ms:
                        telemetryFunctionStateData.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_Ms();
                        telemetryFunctionStateData.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryFunctionStateData.ProductionDateTime_Utc);
                        break;

                    case EPrimitiveTelemetryTlv.SSID:
                        telemetryFunctionStateData.Ssid = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Interface_Name:
                        telemetryFunctionStateData.Name = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Noise:
                        telemetryFunctionStateData.Noise = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Signal_dBm:
                        telemetryFunctionStateData.Signal_dBm = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Physical_Label:
                        telemetryFunctionStateData.PhysicalLabel = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Physical_Name:
                        telemetryFunctionStateData.PhysicalName = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Wireless_Mode:
                        // Enum casts here, and for Security and RoamingType, do not validate, so
                        // an unknown number is stored as an unnamed enum value.
                        telemetryFunctionStateData.Role = (ETypeRole)tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Channel:
                        telemetryFunctionStateData.Channel = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.RSSI_Prct:
                        telemetryFunctionStateData.SignalPrct = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Security_Mode:
                        telemetryFunctionStateData.Security = (EFunctionSecurity)tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Number_Clients:
                        telemetryFunctionStateData.AssociationsNumber = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Connection_State:
                        // Only a decoded value of exactly 9 counts as connected; every other value
                        // gives false.
                        telemetryFunctionStateData.IsConnected = (tlv.Value.ToDerive32() == 9);
                        break;
                    // Writes the same field as the Signal_dBm tag, so whichever of the two comes
                    // later in the entry wins.
                    case EPrimitiveTelemetryTlv.Signal_Level:
                        telemetryFunctionStateData.Signal_dBm = tlv.Value.ToDerive32();
                        break;

                    case EPrimitiveTelemetryTlv.SNR:
                        telemetryFunctionStateData.Snr_dB = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.MAC_Address:
                        telemetryFunctionStateData.MACAddress = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.BSSID:
                        telemetryFunctionStateData.BSsid = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Frequency:
                        telemetryFunctionStateData.Frequency_Mhz = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Quality:
                        telemetryFunctionStateData.SignalQuality = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Est_Throughput:
                        telemetryFunctionStateData.Throughput_Kbps = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Roaming_Status:
                        telemetryFunctionStateData.RoamingType = (ERoamingType)tlv.Value.ToByte();
                        break;


                    default:
                        {
                            // IGNORED OTHER TAGS
                        }
                        break;
                }
            }

            return telemetryFunctionStateData;
        }

        /// <summary>
        /// Position and motion fields go through ToGauge into doubles. An entry without a time tag
        /// keeps DateTime.MinValue for both timestamps and leaves the clock offset untouched.
        /// </summary>
        private TelemetryGpsState GetTelemetryGpsData(TelemetryTlv telemetryGpsTlv)
        {
            var telemetryGpsState = new TelemetryGpsState();

            foreach (var tlv in telemetryGpsTlv.Childs)
            {
                switch ((EPrimitiveTelemetryTlv)Convert.ToUInt32(tlv.HexTag, 16))
                {
                    case EPrimitiveTelemetryTlv.Time_S:
                        telemetryGpsState.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_S();
                        telemetryGpsState.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryGpsState.ProductionDateTime_Utc);
                        break;
                    case EPrimitiveTelemetryTlv.Time_Ms:
                        telemetryGpsState.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_Ms();
                        telemetryGpsState.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryGpsState.ProductionDateTime_Utc);
                        break;

                    case EPrimitiveTelemetryTlv.Gps_Status:
                        telemetryGpsState.Status = tlv.Value.ToByte();
                        break;
                    case EPrimitiveTelemetryTlv.Latitude:
                        telemetryGpsState.Latitude = tlv.Value.ToGauge();
                        break;
                    case EPrimitiveTelemetryTlv.Longitude:
                        telemetryGpsState.Longitude = tlv.Value.ToGauge();
                        break;
                    case EPrimitiveTelemetryTlv.Altitude:
                        telemetryGpsState.Altitude = tlv.Value.ToGauge();
                        break;
                    case EPrimitiveTelemetryTlv.Speed:
                        telemetryGpsState.Speed = tlv.Value.ToGauge();
                        break;
                    case EPrimitiveTelemetryTlv.Direction:
                        telemetryGpsState.CourseDirection = tlv.Value.ToGauge();
                        break;


                    default:
                        {
                            // IGNORED OTHER TAGS
                        }
                        break;
                }
            }

            return telemetryGpsState;
        }

        /// <summary>
        /// Flag tags count as true only when their byte equals 1, so any other byte value gives
        /// false.
        /// </summary>
        private TelemetryMeshLinkData GetTelemetryFunctionMeshLinkData(TelemetryTlv telemetryMeshLinkTlv)
        {
            var telemetryMeshLinkData = new TelemetryMeshLinkData();

            foreach (var tlv in telemetryMeshLinkTlv.Childs)
            {
                switch ((EPrimitiveTelemetryTlv)Convert.ToUInt32(tlv.HexTag, 16))
                {
                    case EPrimitiveTelemetryTlv.Time_S:
                        telemetryMeshLinkData.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_S();
                        telemetryMeshLinkData.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryMeshLinkData.ProductionDateTime_Utc);
                        break;
                    case EPrimitiveTelemetryTlv.Time_Ms:
                        telemetryMeshLinkData.ProductionDateTime_Utc = tlv.Value.ToUtcDateTime_Ms();
                        telemetryMeshLinkData.ReceptionDateTime_Utc = GetReceptionDateTime_Utc(telemetryMeshLinkData.ProductionDateTime_Utc);
                        break;

                    case EPrimitiveTelemetryTlv.Metric:
                        telemetryMeshLinkData.Metric = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Discovery_TimeOut:
                        telemetryMeshLinkData.DiscoveryTimeOut = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.Discovery_Retries:
                        telemetryMeshLinkData.DiscoveryRetries = tlv.Value.ToDerive32();
                        break;
                    case EPrimitiveTelemetryTlv.State_Active:
                        telemetryMeshLinkData.IsMeshLinkActive = tlv.Value.ToByte() == 1;
                        break;
                    case EPrimitiveTelemetryTlv.State_Resolving:
                        telemetryMeshLinkData.IsMeshLinkResolving = tlv.Value.ToByte() == 1;
                        break;
                    case EPrimitiveTelemetryTlv.State_Resolved:
                        telemetryMeshLinkData.IsMeshLinkResolved = tlv.Value.ToByte() == 1;
                        break;
                    case EPrimitiveTelemetryTlv.State_Fixed:
                        telemetryMeshLinkData.IsMeshLinkFixed = tlv.Value.ToByte() == 1;
                        break;
                    case EPrimitiveTelemetryTlv.State_DNS_Valid:
                        telemetryMeshLinkData.IsDnsValid = tlv.Value.ToByte() == 1;
                        break;
                    case EPrimitiveTelemetryTlv.WLAN_Index:
                        telemetryMeshLinkData.WlanIndex = tlv.Value.ToByte();
                        break;
                    // Destination_MAC fills MACAddress, which is the key used to deduplicate mesh
                    // links.
                    case EPrimitiveTelemetryTlv.Destination_MAC:
                        telemetryMeshLinkData.MACAddress = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Next_Hop_MAC:
                        telemetryMeshLinkData.NextHop = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Mesh_Physical_Name:
                        telemetryMeshLinkData.PhysicalName = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;
                    case EPrimitiveTelemetryTlv.Mesh_ID:
                        telemetryMeshLinkData.MeshId = System.Text.Encoding.ASCII.GetString(tlv.Value);
                        break;

                    default:
                        {
                            // IGNORED OTHER TAGS
                        }
                        break;
                }
            }

            return telemetryMeshLinkData;
        }

        /// <summary>
        /// Example: the first timestamp is 10:00:00 and the server clock reads 10:00:03, so the
        /// offset becomes 3 s. A later timestamp of 10:05:00 is then given 10:05:03, whatever its
        /// actual arrival time. The offset belongs to this instance and is shared by every entry
        /// type.
        /// </summary>
        private DateTime GetReceptionDateTime_Utc(DateTime productionDateTime_Utc)
        {
            DateTime receptionDateTime_Utc;

            // ON COMPARE LES HORLOGES ENTRE LES ONDES ET LE SERVEUR
            if (ProductionAndReceptionTimeSpanDifference == null)
            {
                // PERMET DE S'AJUSTER AUTOMATIQUMENT AU PREMIER PAQUETS RECUS
                receptionDateTime_Utc = DateTime.UtcNow;
                // Negative when the product clock runs ahead of the server.
                ProductionAndReceptionTimeSpanDifference = receptionDateTime_Utc - productionDateTime_Utc;
            }
            else
            {
                // PERMET DE SE RECALER SUR L'HEURES DU SERVEUR POUR AVOIR LA MEME BASE DE TEMPS POUR LES GRAPHS
                receptionDateTime_Utc = productionDateTime_Utc + (TimeSpan)ProductionAndReceptionTimeSpanDifference;
            }

            return receptionDateTime_Utc;
        }
    }
}
