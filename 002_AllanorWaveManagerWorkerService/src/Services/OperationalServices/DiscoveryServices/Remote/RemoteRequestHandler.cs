using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Remote;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using Lextm.SharpSnmpLib;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Remote
{
    public static class RemoteRequestHandler
    {
        //OID
        //1.3.6.1.4.1.28097.2.2   AUTH_ID                DeviceId                0-symbolstring
        //1.3.6.1.4.1.28097.3     FIRM_ID               DeviceTypeId            0-integer
        //1.3.6.1.4.1.28097.12    DEVICE_SERIALNUMBER
        //1.3.6.1.4.1.28097.1.5.3 DEVICE_IPv4_IP_MASK   DeviceMask               IP
        //1.3.6.1.4.1.28097.1.5.4 DEVICE_IPv4_GATEWAY   DeviceGateway            IP
        //1.3.6.1.4.1.28097.1.5.1 ADMNET_MODE           IsDHCPEnabled           0-integer
        //Status
        //1.3.6.1.2.1.1.1  		sysDescr ->         DeviceTypeName          0-string description [Model]_[FirmwareID]_[FirmwareVersion]_[Extension]

        public static int BrokerPort = 443;
        public static int DisabledStatusValue = 1;
        public static string EnabledStatusValue = "2";
        /// <summary>
        /// Queries every address in the range in parallel and returns only devices that answered
        /// all requested OIDs; errors are logged and whatever was collected so far is returned.
        /// </summary>
        public static List<RemoteDiscoveredItem> GetRemoteDiscoveredItems(ILogger logger, DiscoverySetting discoverySetting, string startIPAddress, string endIPAddress)
        {
            // ConcurrentBag because the per-address tasks add results from different threads;
            // result order is therefore not stable.
            var remoteDiscoveredItems = new ConcurrentBag<RemoteDiscoveredItem>();
            try
            {
                var searchIPAddresses = GetSearchIPAddresses(startIPAddress, endIPAddress);
                SnmpRequestSetting snmpRequestSetting = SnmpRequestSettingFactory.GetSnmpRequestSetting(discoverySetting);

                var fetchingTasks = new List<Task>();
                searchIPAddresses.ForEach(ipAddress =>
                {
                    // One thread-pool task per address, so a large range queues that many blocking
                    // SNMP requests at once.
                    fetchingTasks.Add(Task.Run(() =>
                    {
                        var remoteDiscoveredItem = GetRemoteDiscoveredItem(logger, snmpRequestSetting, ipAddress);
                        if (remoteDiscoveredItem != null)
                            remoteDiscoveredItems.Add(remoteDiscoveredItem);

                        return Task.CompletedTask;
                    }));
                });
                Task.WaitAll([.. fetchingTasks]);
            }
            catch (Exception ex)
            {
                logger.LogError($"Error during discovering remote products, error: {ex.Message}");
            }
            return remoteDiscoveredItems.ToList();
        }

        private static RemoteDiscoveredItem? GetRemoteDiscoveredItem(ILogger logger, SnmpRequestSetting snmpRequestSetting, IPAddress ipAddress)
        {
            RemoteDiscoveredItem? remoteDiscoveredItem = null;
            try
            {

                List<string> oids = new()
                {
                    "1.3.6.1.4.1.28097.2.2.0",    // OID_DEVICE_ID
                    "1.3.6.1.4.1.28097.3.0",      // OID_DEVICE_TYPE_ID
                    "1.3.6.1.4.1.28097.12.0",     // OID_DEVICE_SERIAL_NUMBER
                    "1.3.6.1.2.1.1.1.0",          // OID_DEVICE_TYPE_NAME
                    "1.3.6.1.4.1.28097.2.1.0",    // OID_MAC_ADDRESS
                    "1.3.6.1.4.1.28097.1.5.3.0",  // OID_IP_MASK
                    "1.3.6.1.4.1.28097.1.5.4.0",  // OID_IP_GATEWAY
                    "1.3.6.1.4.1.28097.1.5.1.0"   // OID_DHCP_STATUS
                };

                // All OIDs go in one GET, so a device must support every one of them to be
                // accepted.
                List<Variable> variables = oids.Select(oid => new Variable(new ObjectIdentifier(oid))).ToList();

                var variableBindings = SnmpEngine.GetMultiple(ipAddress, variables, snmpRequestSetting, out string listeningInterfaceIPAddress);

                // A reply with fewer bindings than requested leaves the item null and the device
                // is skipped.
                if (variables.Count == variableBindings.Count)
                {

                    remoteDiscoveredItem = new RemoteDiscoveredItem
                    {
                        IPAddress = ipAddress.ToString(),
                        ListeningInterfaceIPAddress = listeningInterfaceIPAddress,
                        BrokerPort = BrokerPort
                    };

                    // Processing OIDs
                    foreach (var variableBinding in variableBindings)
                    {
                        // Matching is on the OID string, so the switch labels must stay identical
                        // to the strings in the request list.
                        switch (variableBinding.Id.ToString())
                        {
                            case "1.3.6.1.4.1.28097.2.2.0":
                                remoteDiscoveredItem.Id = variableBinding.Data.ToString();
                                break;
                            case "1.3.6.1.4.1.28097.3.0":
                                // Throws on a non-numeric value, which the outer catch turns into
                                // discarding the whole device.
                                remoteDiscoveredItem.Code = Convert.ToInt32(variableBinding.Data.ToString());
                                break;
                            case "1.3.6.1.4.1.28097.12.0":
                                remoteDiscoveredItem.SerialNumber = variableBinding.Data.ToString();
                                break;
                            case "1.3.6.1.2.1.1.1.0":
                                //Mod(T8)_0101_[FirmwareVersion]_S
                                DeviceTypeNameParser deviceTypeNameParser = new();
                                deviceTypeNameParser.SplitInfo(variableBinding.Data.ToString());
                                // A description that is not in four-part form leaves the firmware
                                // fields unset instead of failing the device.
                                if (string.IsNullOrEmpty(deviceTypeNameParser.Model.Trim()))
                                    break;
                                remoteDiscoveredItem.FirmwareId = deviceTypeNameParser.FirmwareId;
                                remoteDiscoveredItem.FirmwareName = deviceTypeNameParser.Model;
                                remoteDiscoveredItem.FirmwareVersion = deviceTypeNameParser.FirmwareVersion;
                                remoteDiscoveredItem.FirmwareExtension = deviceTypeNameParser.Extension;
                                break;
                            case "1.3.6.1.4.1.28097.1.5.3.0":
                                remoteDiscoveredItem.IPMask = variableBinding.Data.ToString();
                                break;
                            case "1.3.6.1.4.1.28097.1.5.4.0":
                                try
                                {
                                    remoteDiscoveredItem.IPGateway = variableBinding.Data.ToString();
                                }
                                catch (Exception)
                                {
                                    remoteDiscoveredItem.IPGateway = "0.0.0.0";
                                }
                                break;
                            case "1.3.6.1.4.1.28097.1.5.1.0":
                                // The status is compared as text against "2"; any other value,
                                // including 1, means DHCP is off.
                                if (variableBinding.Data.ToString() == EnabledStatusValue)
                                    remoteDiscoveredItem.IsDhcpEnabled = true;
                                else
                                    remoteDiscoveredItem.IsDhcpEnabled = false;
                                break;
                            case "1.3.6.1.4.1.28097.2.1.0":
                                try
                                {
                                    if (variableBinding.Data is OctetString octetString)
                                    {
                                        byte[] macAddressBytes = octetString.GetRaw();
                                        remoteDiscoveredItem.MACAddress = ConvertMacAddress(macAddressBytes);
                                    }
                                    else
                                    {
                                        logger.LogError("Error processing OID_MAC_ADDRESS: Data is not of type OctetString");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.LogError($"Error processing OID_MAC_ADDRESS: {ex.Message}");
                                }
                                break;
                            default:
                                logger.LogError("Error during discovering remote product, error: inknown identifier");
                                break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"Error during discovering remote product {ipAddress.ToString()}, error: {ex.Message}");
                remoteDiscoveredItem = null;
            }
            return remoteDiscoveredItem;
        }

        private static string ConvertMacAddress(byte[] macAddressBytes)
        {
            // Each raw byte becomes two uppercase hex digits, e.g. bytes 0,26,43,60,77,94 give
            // "00:1A:2B:3C:4D:5E".
            return string.Join(":", macAddressBytes.Select(b => b.ToString("X2")));
        }


        private static List<IPAddress> GetSearchIPAddresses(string startIPAddress, string endIPAddress)
        {
            //In this point startIPAddress and endIPAddress have been validated as IPv4 address
            var searchIPAddresses = new List<IPAddress>();
            // A single address is handled apart because the do-while below always steps past the
            // start first.
            if (startIPAddress == endIPAddress)
            {
                var tmpIPAddress = IPAddress.Parse(startIPAddress);
                if (!IsBroadcastOrNetworkAddress(tmpIPAddress))
                    searchIPAddresses.Add(tmpIPAddress);
            }
            else
            {
                var tmpIPAddress = IPAddress.Parse(startIPAddress);
                if (IsAfter(tmpIPAddress, IPAddress.Parse(endIPAddress)))
                    return searchIPAddresses;

                if (!IsBroadcastOrNetworkAddress(tmpIPAddress))
                    searchIPAddresses.Add(tmpIPAddress);

                // Steps one address at a time until the text form equals endIPAddress, so end must
                // be written in the canonical form IPAddress.ToString produces.
                do
                {
                    tmpIPAddress = GetNextIPAddress(tmpIPAddress, 1);
                    if (!IsBroadcastOrNetworkAddress(tmpIPAddress))
                        searchIPAddresses.Add(tmpIPAddress);
                }
                while (tmpIPAddress.ToString() != endIPAddress);
            }
            return searchIPAddresses;
        }

        private static bool IsAfter(IPAddress first, IPAddress second)
        {
            var firstBytes = first.GetAddressBytes();
            var secondBytes = second.GetAddressBytes();
            for (int i = 0; i < firstBytes.Length && i < secondBytes.Length; i++)
            {
                if (firstBytes[i] != secondBytes[i])
                    return firstBytes[i] > secondBytes[i];
            }
            return false;
        }

        private static bool IsBroadcastOrNetworkAddress(IPAddress ipAddress)
        {
            if (IPAddress.IsLoopback(ipAddress))//127.0.0.1
            {
                return true;
            }

            if (ipAddress.Equals(IPAddress.Broadcast))//255.255.255.255
            {
                return true;
            }

            var addressBytes = ipAddress.GetAddressBytes();
            // Any address ending in .255 is skipped regardless of the real subnet mask; .0
            // addresses are not excluded.
            if (addressBytes.Last() == 255)
            {
                return true;
            }

            return false;
        }

        private static IPAddress GetNextIPAddress(IPAddress baseAdr, int IncrementValue)
        {
            void swap(byte[] tab, int i, int j)
            {
                byte b = tab[i];
                tab[i] = tab[j];
                tab[j] = b;
            }

            byte[] tabBytes = baseAdr.GetAddressBytes();
            // Reversing the bytes puts the last octet lowest before BitConverter reads them, which
            // assumes a little-endian machine.
            swap(tabBytes, 0, 3);
            swap(tabBytes, 1, 2);
            // On transforme tabBytes en IPInt pour ajouter + 1
            tabBytes = BitConverter.GetBytes(BitConverter.ToInt32(tabBytes, 0) + IncrementValue);
            //On re-transforme IPInt en IPAdr pour le retour
            swap(tabBytes, 0, 3);
            swap(tabBytes, 1, 2);
            return new IPAddress(tabBytes);
        }
    }
}
