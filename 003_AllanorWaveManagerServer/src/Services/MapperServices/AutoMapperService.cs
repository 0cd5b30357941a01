/*
 * Registers AutoMapper conversions between the server's data models and the shared DTO types. All
 * of them are declared in one constructor, which AutoMapper runs when it loads the profile; the
 * resulting maps are then used wherever the application maps objects. Maps declared with
 * ReverseMap work in both directions, while the others convert only from the first type argument
 * to the second. Some maps add rules: members that are ignored, members copied only when the
 * source is non-null, and hooks that call model methods before or after the copy.
 */
using Microsoft.AspNetCore.Components.Authorization;
using System.Collections.Generic;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.NetworkDatas;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Allanor.WaveManager.Shared.DTO.Status;
using AutoMapper;
using Allanor.WaveManager.Data.Models.Licenses;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Shared.DTO.MapView;
using Allanor.WaveManager.Data.Models.RoamingDatas;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Catalogs;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Data.Models.CustomizableData;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.MapperServices
{
    /// <summary>
    /// AutoMapper reads the maps from a Profile subclass, so all the configuration lives in the
    /// constructor and the class holds no state.
    /// </summary>
    public class AutoMapperService : Profile
    {
        /// <summary>
        /// Each CreateMap call adds one configured direction, and any member it does not name is
        /// matched to the other type by name. A type pair with no map here cannot be converted
        /// through this profile.
        /// </summary>
        public AutoMapperService()
        {
            //Mapping for Settings
            CreateMap<AlarmSetting, AlarmSettingDTO>().ReverseMap();
            CreateMap<DashboardSetting, DashboardSettingDTO>().ReverseMap();
            CreateMap<NotificationSetting, NotificationSettingDTO>().ReverseMap();
            CreateMap<Notification, NotificationDTO>().ReverseMap();
            CreateMap<CollectSetting, CollectSettingDTO>().ReverseMap();
            CreateMap<CommandSetting, CommandSettingDTO>().ReverseMap();
            CreateMap<ClientSetting, ClientSettingDTO>().ReverseMap();
            CreateMap<DiscoverySetting, DiscoverySettingDTO>().ReverseMap();
            // This map is one-way, so this profile gives no conversion from UserDTO back to User.
            CreateMap<User, UserDTO>();
            CreateMap<AccountSetting, AccountSettingDTO>().ReverseMap();

            // Mapping for catalogs, groups and firmwares
            CreateMap<Catalog, CatalogDTO>();
            CreateMap<CatalogVersion, CatalogVersionDTO>();
            CreateMap<Group, Allanor.WaveManager.Shared.DTO.Groups.GroupDTO>();
            // The DTO-to-Group direction is declared separately rather than with ReverseMap so
            // these three members can be ignored. When a GroupDTO is mapped onto an existing
            // Group, its Firmware, ReferenceConfigurationTemplate and Parent keep their current
            // values. On a new Group they keep the type's defaults.
            CreateMap<Allanor.WaveManager.Shared.DTO.Groups.GroupDTO, Group>()
                .ForMember(x => x.Firmware, o => o.Ignore())
                .ForMember(x => x.ReferenceConfigurationTemplate, o => o.Ignore())
                .ForMember(x => x.Parent, o => o.Ignore());
            CreateMap<GroupAssignment, Allanor.WaveManager.Shared.DTO.Groups.GroupAssignmentDTO>();
            CreateMap<Firmware, FirmwareDTO>();

            //Mapping for Licenses
            CreateMap<LicenseStatus, LicenseStatusDTO>();
            CreateMap<ActivatedLicense, ActivatedLicenseDTO>();
            CreateMap<LicenseLog, LicenseLogDTO>();
            // License requests only flow inward, from the DTO to the model.
            CreateMap<LicenseRequestDTO, LicenseRequest>();

            //Mapping for Status
            CreateMap<GnssStatus, GnssStatusDTO>().ReverseMap();
            CreateMap<ProductLicense, ProductLicenseDTO>()
                .ForMember(productLicenseDTO => productLicenseDTO.WaitingLevel, opt =>
                {
                    // WaitingLevel comes from the pending request's Level, or null when there is
                    // no pending request. The cast to ELicenseLevel? gives both branches of the
                    // conditional the same nullable type. For example, a license with no
                    // PendingLicenseRequest yields a DTO whose WaitingLevel is null.
                    opt.MapFrom(productLicense => productLicense.PendingLicenseRequest != null ? productLicense.PendingLicenseRequest.Level : (ELicenseLevel?)null);
                });
            CreateMap<ProductStorageStatus, ProductStorageStatusDTO>();
            // BeforeMap calls DeductStates on the source ProductStatus before any member is
            // copied, so the DTO gets the states as DeductStates leaves them. The call works on
            // the source object itself each time a ProductStatus is mapped with this map.
            CreateMap<ProductStatus, ProductStatusDTO>().BeforeMap((productStatus, productStatusDTO) => productStatus.DeductStates());

            //Mapping for network items (network topology)
            CreateMap<Product, ProductDTO>()
                .ForMember(productDTO => productDTO.NTPServerNames, opt =>
                {
                    // NTPServerNames is mapped explicitly from the member of the same name on
                    // Product.
                    opt.MapFrom(product => product.NTPServerNames);
                });
            CreateMap<PendingProduct, PendingProductDTO>();
            // The full namespace is written out for DiscoveredProduct, and ReverseMap lets
            // discovered products be converted in both directions.
            CreateMap<Allanor.WaveManager.Data.Operational.DiscoveredProducts.DiscoveredProduct, DiscoveredProductDTO>().ReverseMap();
            CreateMap<BandwidthItemStatus, BandwidthItemStatusDTO>();
            CreateMap<Element, ElementDTO>();
            CreateMap<WirelessElement, WirelessElementDTO>();
            CreateMap<CellularElementStatus, CellularElementStatusDTO>();
            CreateMap<CellularElement, CellularElementDTO>()
                .ForMember(cellularElementDTO => cellularElementDTO.CurrentStatus, opt =>
                {
                    // CurrentStatus is mapped explicitly and is converted with the
                    // CellularElementStatus map declared above.
                    opt.MapFrom(cellularElement => cellularElement.CurrentStatus);
                });
            CreateMap<GnssElement, GnssElementDTO>();
            CreateMap<IPv4AddressData, IPv4AddressDTO>();
            CreateMap<IPv6AddressData, IPv6AddressDTO>();
            CreateMap<NetworkInterfaceStatus, NetworkInterfaceStatusDTO>();
            CreateMap<NetworkInterface, NetworkInterfaceDTO>()
                .ForMember(networkInterfaceDTO => networkInterfaceDTO.CurrentStatus, opt =>
            {
                // CurrentStatus and AssociatedInterfaceNames are each mapped explicitly from the
                // same-named source members, and the status uses the NetworkInterfaceStatus map
                // above.
                opt.MapFrom(networkInterface => networkInterface.CurrentStatus);
            })
            .ForMember(networkInterfaceDTO => networkInterfaceDTO.AssociatedInterfaceNames, opt =>
            {
                opt.MapFrom(networkInterface => networkInterface.AssociatedInterfaceNames);
            });
            CreateMap<WirelessInterfaceStatus, WirelessInterfaceStatusDTO>();
            CreateMap<WirelessInterface, WirelessInterfaceDTO>()
                .ForMember(wirelessInterfaceDTO => wirelessInterfaceDTO.CurrentStatus, opt =>
                {
                    // The status member is converted with the WirelessInterfaceStatus map declared
                    // just before.
                    opt.MapFrom(wirelessInterface => wirelessInterface.CurrentStatus);
                });
            CreateMap<AssociatedClientStatus, AssociatedClientStatusDTO>();
            CreateMap<AssociatedClient, AssociatedClientDTO>();
            CreateMap<MeshLinkStatus, MeshLinkStatusDTO>();

            // Mapping for archives
            CreateMap<BigDataArchive, Allanor.WaveManager.Shared.DTO.BigDataArchives.BigDataArchiveDTO>();

            // Mapping for records
            CreateMap<WirelessInterfaceRecord, Allanor.WaveManager.Shared.DTO.Records.WirelessInterfaceRecordDTO>();
            CreateMap<CellularElementRecord, Allanor.WaveManager.Shared.DTO.Records.CellularElementRecordDTO>();
            CreateMap<GnssRecord, Allanor.WaveManager.Shared.DTO.Records.GnssRecordDTO>();
            CreateMap<RoamingAccessPointData, Allanor.WaveManager.Shared.DTO.Records.RoamingAccessPointDTO>();
            CreateMap<RoamingRecord, Allanor.WaveManager.Shared.DTO.Records.RoamingRecordDTO>();
            CreateMap<BandwidthRecord, Allanor.WaveManager.Shared.DTO.Records.BandwidthRecordDTO>();

            // Mapping for Logging
            CreateMap<Syslog, SyslogDTO>();
            CreateMap<Wmlog, WmlogDTO>();

            // Mapping for customization
            CreateMap<CustomizableSystemData, CustomizableSystemDataDTO>().ReverseMap();
            CreateMap<CustomizableElementData, CustomizableElementDataDTO>().ReverseMap();
            CreateMap<CustomizableWirelessElementData, CustomizableWirelessElementDataDTO>().ReverseMap();
            CreateMap<CustomizableWirelessInterfaceData, CustomizableWirelessInterfaceDataDTO>().ReverseMap();
            CreateMap<CustomizableNetworkInterfaceData, CustomizableNetworkInterfaceDataDTO>().ReverseMap();
            CreateMap<CustomizableProductData, CustomizableProductDataDTO>().ReverseMap();

            // Mapping for configurations
            CreateMap<ReferenceConfiguration, ReferenceConfigurationDTO>();
            CreateMap<ReferenceConfigurationTemplate, ReferenceConfigurationTemplateDTO>();            
            // These pairs make the address types two-way, so DTO address lists can be turned back
            // into address data when update requests are mapped.
            CreateMap<IPv4AddressDTO, IPv4AddressData>().ReverseMap();
            CreateMap<IPv6AddressDTO, IPv6AddressData>().ReverseMap();

            // Updates are only converted outward, from model to DTO.
            CreateMap<Update, UpdateDTO>();
            //SystemUpdate
            CreateMap<SystemUpdateRequestDTO, SystemUpdateData>()
             .ForMember(systemUpdateData => systemUpdateData.NTPServerNames, opt =>
             {
                 // NTPServerNames is copied only when the request's list is non-null. With a null
                 // list the destination member is left as it was, so mapping a request onto an
                 // existing SystemUpdateData keeps the names already stored there. An empty,
                 // non-null list is still copied.
                 opt.Condition(systemUpdateRequestDTO => systemUpdateRequestDTO.NTPServerNames != null);
             });
            // The reverse direction is declared by hand rather than with ReverseMap so the same
            // null condition applies when converting data back into a request.
            CreateMap<SystemUpdateData, SystemUpdateRequestDTO>()
                .ForMember(systemUpdateRequestDTO => systemUpdateRequestDTO.NTPServerNames, opt =>
                {
                    opt.Condition(systemUpdateData => systemUpdateData.NTPServerNames != null);
                });
            //WirelessElementUpdate
            CreateMap<WirelessElementUpdateRequestDTO, WirelessElementUpdateData>().ReverseMap();
            //WirelessInterfaceUpdate
            CreateMap<WirelessInterfaceUpdateRequestDTO, WirelessInterfaceUpdateData>().ReverseMap();
            //NetworkInterfaceUpdate
            CreateMap<NetworkInterfaceUpdateRequestDTO, NetworkInterfaceUpdateData>()
                .ForMember(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv4Addresses, opt =>
                {
                    // Each of the four list members is copied only when the request's list is
                    // non-null. A request that sets only IPv6Addresses changes IPv6Addresses and
                    // leaves the IPv4, DNS and associated-name lists of an existing
                    // NetworkInterfaceUpdateData untouched.
                    opt.Condition(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv4Addresses != null);
                })
                .ForMember(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv4DnsAddresses, opt =>
                {
                    opt.Condition(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv4DnsAddresses != null);
                })
                .ForMember(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv6Addresses, opt =>
                {
                    opt.Condition(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv6Addresses != null);
                })
                .ForMember(networkInterfaceUpdateData => networkInterfaceUpdateData.AssociatedInterfaceNames, opt =>
                {
                    opt.Condition(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.AssociatedInterfaceNames != null);
                });
            // The same four non-null conditions are repeated for the data-to-request direction.
            CreateMap<NetworkInterfaceUpdateData, NetworkInterfaceUpdateRequestDTO>()
                .ForMember(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv4Addresses, opt =>
                {
                    opt.Condition(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv4Addresses != null);
                })
                .ForMember(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv4DnsAddresses, opt =>
                {
                    opt.Condition(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv4DnsAddresses != null);
                })
                .ForMember(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.IPv6Addresses, opt =>
                {
                    opt.Condition(networkInterfaceUpdateData => networkInterfaceUpdateData.IPv6Addresses != null);
                })
                .ForMember(networkInterfaceUpdateRequestDTO => networkInterfaceUpdateRequestDTO.AssociatedInterfaceNames, opt =>
                {
                    opt.Condition(networkInterfaceUpdateData => networkInterfaceUpdateData.AssociatedInterfaceNames != null);
                });
            //WebServerUpdate
            CreateMap<WebServerUpdateRequestDTO, WebServerUpdateData>().ReverseMap();
            // AfterMap runs DeductOptions on the newly filled HighVolumeDataCollectionUpdateData
            // after the request's members are copied, so it sees the final values. The hook is
            // attached before ReverseMap and so belongs to the request-to-data direction.
            CreateMap<HighVolumeDataCollectionUpdateRequestDTO, HighVolumeDataCollectionUpdateData>().AfterMap((hvdDTO, hvd) => hvd.DeductOptions()).ReverseMap();
            //Allanor specific updates
            CreateMap<CustomizationUpdateRequestDTO, CustomizationUpdateData>().ReverseMap();

            //WIFI
            CreateMap<WiFiScanItem, WiFiScanItemDTO>();
            // The result wrapper for a scan is mapped as a closed generic type. Scan items inside
            // it are converted with the WiFiScanItem map above wherever the DTO's members expect
            // WiFiScanItemDTO.
            CreateMap<TActionResult<List<WiFiScanItem>>, GetWiFiScanDataResultDTO>();

            // Common Actions
            CreateMap<TActionResult<object>, ActionResultDTO>();
            CreateMap<TActionResult<string>, TestActionResultDTO>();

            //Mapping for MapView
            CreateMap<MapViewDTO, MapView>().ReverseMap();
        }
    }
}
