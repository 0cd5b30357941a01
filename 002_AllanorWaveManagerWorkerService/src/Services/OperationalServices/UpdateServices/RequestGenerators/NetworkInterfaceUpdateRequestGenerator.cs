/*
 * Turns one stored network interface update into an update request that applies the same settings
 * to every interface in a supplied list. The constructor keeps the update and the list.
 * GetUpdateRequestAsync reads the update's data once and copies it into one request-data entry per
 * interface, with entries differing only by Name. It then wraps the array, with the update's Id
 * and type, in a result marked as generated; no failure path exists, so ErrorMessage stays unset.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class NetworkInterfaceUpdateRequestGenerator : IUpdateRequestGenerator
    {
        /// <summary>
        /// Source of the request's Id, type and settings; also returned through Update.
        /// </summary>
        private readonly NetworkInterfaceUpdate _networkInterfaceUpdate;
        /// <summary>
        /// Only each interface's Name is read. An empty list yields an empty Data array that is
        /// still reported as generated.
        /// </summary>
        private readonly List<NetworkInterface> _networkInterfaces;

        /* ********************************************************************/
        public Update Update { get { return _networkInterfaceUpdate; } }
        public string Name { get { return "Network Interface update"; } }

        /* ********************************************************************/
        public NetworkInterfaceUpdateRequestGenerator(
            NetworkInterfaceUpdate networkInterfaceUpdate,
            List<NetworkInterface> networkInterfaces)
        {
            _networkInterfaceUpdate = networkInterfaceUpdate;
            _networkInterfaces = networkInterfaces;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            NetworkInterfaceUpdateData updateData = _networkInterfaceUpdate.Data;
            // One entry per interface, in list order: interfaces eth0 and eth1 give two entries
            // with identical settings and the names eth0 and eth1. Address lists are rebuilt as
            // new IPv4AddressItem and IPv6AddressItem objects, and a null list stays null through
            // ?. instead of becoming empty. DNS addresses and associated interface names are
            // assigned directly.
            NetworkInterfaceUpdateRequestData[] updateRequestData = _networkInterfaces.Select(networkInterface => new NetworkInterfaceUpdateRequestData()
                {
                    Name = networkInterface.Name,
                    Label = updateData.Label,
                    State = updateData.State,
                    IPv4Mode = updateData.IPv4Mode,
                    IPv4Addresses = updateData.IPv4Addresses?.Select(ip => new IPv4AddressItem
                    {
                        IPv4Address = ip.IPv4Address,
                        IPv4Mask = ip.IPv4Mask
                    }).ToList(),
                    IPv4Gateway = updateData.IPv4Gateway,
                    IPv4DnsAddresses = updateData.IPv4DnsAddresses,
                    IPv6Mode = updateData.IPv6Mode,
                    IPv6Addresses = updateData.IPv6Addresses?.Select(ip => new IPv6AddressItem
                    {
                        IPv6Address = ip.IPv6Address,
                        IPv6PrefixLength = ip.IPv6PrefixLength
                    }).ToList(),
                    IPv6Gateway = updateData.IPv6Gateway,
                    AssociatedInterfaceNames = updateData.AssociatedInterfaceNames
                }
            ).ToArray();

            // Always reports success because nothing above can signal a failure.
            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest()
                {
                    Id = _networkInterfaceUpdate.Id,
                    Type = _networkInterfaceUpdate.UpdateType,
                    Data = updateRequestData
                }
            };
        }
    }
}
