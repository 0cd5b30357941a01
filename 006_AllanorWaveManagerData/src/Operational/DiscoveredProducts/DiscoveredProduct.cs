/*
 * Copies the fields of a local or remote discovery item into one flat record of a network device's
 * identity, firmware, addressing and listening ports. The two item constructors are the only code
 * here that fills the record. The parameterless constructor leaves it empty for the caller to
 * populate. The two sources do not fill the same set: only the local item supplies
 * ListeningInterfaceName, and neither constructor sets FileTransferPort.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Remote;

namespace Allanor.WaveManager.Data.Operational.DiscoveredProducts
{
    /// <summary>
    /// A device found on the network, built from a local or a remote discovery item. Every record
    /// built from either item starts with the Ok status.
    /// </summary>
    public class DiscoveredProduct
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings, so each string property holds
        /// null until a constructor or caller assigns it.
        /// </summary>
        public string Id { get; set; } = null!;
        public int Code { get; set; }
        public string SerialNumber { get; set; } = null!;
        public string IPAddress { get; set; } = null!;
        public string FirmwareId { get; set; } = null!;
        public string FirmwareName { get; set; } = null!;
        public string FirmwareVersion { get; set; } = null!;
        public string FirmwareExtension { get; set; } = null!;
        public string ListeningInterfaceIPAddress { get; set; } = null!;
        //Interface name is required in case of product that is discovered by 
        //WMC client but belonging to a subnet not attached to the WMS that has provided
        //the list at first time.
        public string ListeningInterfaceName { get; set; } = null!;
        public int BrokerPort { get; set; }
        /// <summary>
        /// Neither item constructor assigns this port, so it stays 0 unless set directly.
        /// </summary>
        public int FileTransferPort { get; set; }
        public string MACAddress { get; set; } = null!;
        public string Description { get; set; } = null!;
        public string IPGateway { get; set; } = null!;
        public string IPMask { get; set; } = null!;
        public bool IsDhcpEnabled { get; set; }
        public EDiscoveredProductStatus Status { get; set; }

        /// <summary>
        /// Leaves all strings null, numbers 0, IsDhcpEnabled false and Status at the enum's zero
        /// value, which is not necessarily Ok.
        /// </summary>
        public DiscoveredProduct()
        { }

        /// <summary>
        /// Copies each string reference from the local item, so a null field on the item stays null
        /// here. A null item throws NullReferenceException at the first property read.
        /// </summary>
        public DiscoveredProduct(LocalDiscoveredItem localDiscoveredItem)
        {
            Id = localDiscoveredItem.Id;
            Code = localDiscoveredItem.Code;
            SerialNumber = localDiscoveredItem.SerialNumber;
            IPAddress = localDiscoveredItem.IPAddress;
            FirmwareId = localDiscoveredItem.FirmwareId;
            FirmwareName = localDiscoveredItem.FirmwareName;
            FirmwareVersion = localDiscoveredItem.FirmwareVersion;
            FirmwareExtension = localDiscoveredItem.FirmwareExtension;
            ListeningInterfaceIPAddress = localDiscoveredItem.ListeningInterfaceIPAddress;
            ListeningInterfaceName = localDiscoveredItem.ListeningInterfaceName;
            BrokerPort = localDiscoveredItem.BrokerPort;
            MACAddress = localDiscoveredItem.MACAddress;
            Description = localDiscoveredItem.Description;
            IPGateway = localDiscoveredItem.IPGateway;
            IPMask = localDiscoveredItem.IPMask;
            IsDhcpEnabled = localDiscoveredItem.IsDhcpEnabled;
            Status = EDiscoveredProductStatus.Ok;
        }

        /// <summary>
        /// Does the same copy as the local constructor except ListeningInterfaceName, which stays
        /// null on records built here. A null item throws NullReferenceException at its first read.
        /// </summary>
        public DiscoveredProduct(RemoteDiscoveredItem remoteDiscoveredItem)
        {
            Id = remoteDiscoveredItem.Id;
            Code = remoteDiscoveredItem.Code;
            SerialNumber = remoteDiscoveredItem.SerialNumber;
            IPAddress = remoteDiscoveredItem.IPAddress;
            FirmwareId = remoteDiscoveredItem.FirmwareId;
            FirmwareName = remoteDiscoveredItem.FirmwareName;
            FirmwareVersion = remoteDiscoveredItem.FirmwareVersion;
            FirmwareExtension = remoteDiscoveredItem.FirmwareExtension;
            ListeningInterfaceIPAddress = remoteDiscoveredItem.ListeningInterfaceIPAddress;
            BrokerPort = remoteDiscoveredItem.BrokerPort;
            MACAddress = remoteDiscoveredItem.MACAddress;
            Description = remoteDiscoveredItem.Description;
            IPGateway = remoteDiscoveredItem.IPGateway;
            IPMask = remoteDiscoveredItem.IPMask;
            IsDhcpEnabled = remoteDiscoveredItem.IsDhcpEnabled;
            // Records from remote discovery also start with the Ok status.
            Status = EDiscoveredProductStatus.Ok;
        }
    }
}
