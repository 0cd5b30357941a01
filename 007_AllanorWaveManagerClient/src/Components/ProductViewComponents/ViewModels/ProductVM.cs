/*
 * Wraps a ProductDTO together with client settings as a row model for a product grid. Most
 * properties read through to the DTO, its CurrentStatus or its CurrentLicense each time they are
 * accessed, so the grid always shows the DTO's current contents. SortingGrid attributes give each
 * column's header, visibility, CSS classes and sortability. Colors and icons come from
 * ClientSettingService and LicenseTools, and the color lookups use the client settings held beside
 * the DTO. The wireless element and interface wrappers follow the same read-through pattern, and
 * WirelessInterfaceVM replaces missing or placeholder status values with "-".
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.Components.LicenseComponents;
using Allanor.WaveManager.Client.Components.ProductStorageComponents.ViewModels;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.SortableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    /// <summary>
    /// Holds no copies of product data apart from IsSelected and the three sub-view-models;
    /// everything else is computed from _model on each read.
    /// </summary>
    public class ProductVM : IIsSelectable, IHasIp, IHasVersion, IHasFirmware
    {
        /// <summary>
        /// This is the wrapped DTO; the filter tags and every read-through property depend on it.
        /// </summary>
        private ProductDTO _model { get; set; }
        /// <summary>
        /// Color properties read this on each access, so replacing it through SetClientSettingDTO
        /// recolors rows without rebuilding the view model.
        /// </summary>
        private ClientSettingDTO _clientSettingDTO { get; set; }


        /// <summary>
        /// Returns the wrapped instance itself, so a ProductVM can be passed wherever a ProductDTO
        /// is expected.
        /// </summary>
        public static implicit operator ProductDTO(ProductVM vm) => vm._model;


        /// <summary>
        /// productDTO and its CurrentStatus must be non-null, because the storage sub-model is
        /// built from CurrentStatus.ProductStorageStatus right away. Role and GnssStatus receive
        /// the same DTO reference.
        /// </summary>
        public ProductVM(ProductDTO productDTO, ClientSettingDTO clientSettingDTO)
        {
            _model = productDTO;
            Role = new ProductWirelessRoleVM (productDTO);
            GnssStatus = new ProductGnssVM(productDTO);
            StorageStatus = new ProductStorageStatusVM (productDTO.CurrentStatus.ProductStorageStatus);
            _clientSettingDTO = clientSettingDTO;
        }
        public void SetClientSettingDTO(ClientSettingDTO dto) => _clientSettingDTO = dto;
        public ClientSettingDTO GetClientSettingDTO() => _clientSettingDTO;

        // Product state
        [SortingGrid ("IsSelected", IsHeaderVisible =false)]
        public bool IsSelected { get; set; }
        /// <summary>
        /// Read live from CurrentStatus; ProductStateFilterTag compares it as an integer.
        /// </summary>
        [SortingGrid ("State", IsVisible = false)]
        public EProductState State => _model.CurrentStatus.State;
        /// <summary>
        /// The color is chosen from the current client settings and the current state on each read.
        /// </summary>
        [SortingGrid("ProductStateColor", IsVisible = false)]
        public string ProductStateColor => ClientSettingService.GetProductStateColor(_clientSettingDTO, State);


        // Product Data
        [SortingGrid("Model", ClassThead = "d-table-cell align-self-center")]
        public string Model => _model.Model;
        /// <summary>
        /// A null group name becomes an empty string.
        /// </summary>
        [SortingGrid("Group", IsVisible = true, ClassThead = "d-none d-md-table-cell align-self-center")]
        public string GroupName => _model.GroupName ?? string.Empty;
        [SortingGrid("Serial Number", ClassThead = "d-table-cell align-self-center")]
        public string SerialNumber => _model.SerialNumber;
        [SortingGrid("Product Id", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string UniqueId => _model.Id;
        [SortingGrid("Firmware", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string FirmwareId => _model.FirmwareId;
        [SortingGrid("Firmware Version", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string Version => _model.FirmwareVersion;        
        [SortingGrid("Default IP Address", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string IPAddress => _model.CurrentStatus.DefaultIPAddress;
        [SortingGrid("Hostname", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string Hostname => _model.Hostname;
        [SortingGrid("Description", ClassThead = "d-none d-md-table-cell align-self-center")]
        public string Description => _model.Description;
        [SortingGrid("Wireless Roles", ClassThead = "d-none d-md-table-cell align-self-center", AllowSort = false)]
        public ProductWirelessRoleVM Role { get; set; }

        /// <summary>
        /// The nullable UTC time is converted to local time and formatted as year-month-day with
        /// 24-hour hours, minutes and seconds; a null time gives an empty string.
        /// </summary>
        [SortingGrid("LastConnection", IsVisible = false)]
        public string LastConnection => _model.CurrentStatus.LastDetectionDateTime_Utc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";
        [SortingGrid("Code", IsVisible = false)]
        public int Code => _model.Code;
        /// <summary>
        /// True only when the state is Online; every other state counts as unreachable.
        /// </summary>
        [SortingGrid("IsReachable", IsVisible = false)]
        public bool IsReachable => _model.CurrentStatus.State == EProductState.Online;
        /// <summary>
        /// Returns the same Id as UniqueId, unchanged.
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id;
        [SortingGrid("GnssStatus", IsVisible = false)]
        public ProductGnssVM? GnssStatus { get; set; }


        // Product Configuration State

        [SortingGrid("Configuration State", ClassThead = "d-none d-md-table-cell align-self-center")]
        public EProductConfigurationState MainConfigurationState => _model.CurrentStatus.ConfigurationStates.GetMainConfigurationState();
        /// <summary>
        /// The main state is recomputed from ConfigurationStates on every access, up to twice per
        /// read here. The None state maps to an empty string rather than to its enum description.
        /// </summary>
        [SortingGrid("ProductConfigurationStateDescription", IsVisible = false)]
        public string ProductConfigurationStateDescription
        {
            get
            {
                if (MainConfigurationState == EProductConfigurationState.None)
                {
                    return String.Empty;
                }
                return MainConfigurationState.GetDescription();
            }
        }
        /// <summary>
        /// The icon depends only on the state, while the color below also depends on the client
        /// settings.
        /// </summary>
        [SortingGrid("ProductConfigurationStateIcon", IsVisible = false)]
        public string ProductConfigurationStateIcon => ClientSettingService.GetProductConfigurationStateIcon(MainConfigurationState);
        [SortingGrid("ProductConfigurationStateColor", IsVisible = false)]
        public string ProductConfigurationStateColor => ClientSettingService.GetProductConfigurationStateColor(_clientSettingDTO, MainConfigurationState);


        // Product warning state

        [SortingGrid("WarningStates", IsVisible = false)]
        public EProductWarningState WarningStates => _model.CurrentStatus.WarningStates;

        // Product storage state
        [SortingGrid("StorageStatus", IsVisible = false)]
        public ProductStorageStatusVM StorageStatus { get; set; }
        /// <summary>
        /// Both storage columns delegate to the StorageStatus sub-model built in the constructor.
        /// </summary>
        [SortingGrid("StorageSpaceClass", IsVisible = false)]
        public string StorageSpaceClass => StorageStatus.GetStorageSpaceColorClass();
        /// <summary>
        /// The used space as a percentage, as provided by StorageStatus.
        /// </summary>
        [SortingGrid("Storage Usage", ClassThead = "d-none d-md-table-cell align-self-center")]
        public int UsedDataSize_Pr => StorageStatus.UsedDataSize_Pr;

        // Product license state
        [SortingGrid("License Level", ClassThead = "d-none d-md-table-cell align-self-center")]
        public ELicenseLevel LicenseLevel => _model.CurrentLicense.Level;
        /// <summary>
        /// License icon and descriptions are derived through LicenseTools from CurrentLicense, read
        /// on each access.
        /// </summary>
        [SortingGrid("LicenseLevelIcon", IsVisible = false)]
        public string LicenseLevelIcon => LicenseTools.GetLicenseLevelIcon(LicenseLevel);
        [SortingGrid("Automatic License Renewal State", IsVisible = false)]
        public string AutomaticLicenseRenewalState => LicenseTools.GetAutomaticLicenseRenwalStateDescription(_model.CurrentLicense.IsAutomaticRenewalEnabled);
        [SortingGrid("AutomaticLicenseRenewalStateIcon", IsVisible = false)]
        public string AutomaticLicenseRenewalStateIcon => LicenseTools.GetAutomaticLicenseRenwalStateIcon(_model.CurrentLicense.IsAutomaticRenewalEnabled);
        /// <summary>
        /// The reserved count is returned as text through ToString.
        /// </summary>
        [SortingGrid("ReservedTokenNumber", IsVisible = false)]
        public string ReservedTokenNumber => _model.CurrentLicense.ReservedNumber.ToString();
        [SortingGrid("License Expiration", IsVisible = false)]
        public string LicenseExpirationDateTime => LicenseTools.GetLicenseExpirationDateTimeDescription(_model.CurrentLicense.ExpirationDateTime_Utc);
        [SortingGrid("LicenseExpirationDateTimeIcon", IsVisible = false)]
        public string LicenseExpirationDateTimeIcon => LicenseTools.GetLicenseExpirationDateTimeIcon(_model.CurrentLicense.ExpirationDateTime_Utc);    

        // Product license state
        [SortingGrid("Waiting License Level", IsVisible = false)]
        public ELicenseLevel? WaitingLicenseLevel => _model.CurrentLicense.WaitingLevel;

        // Product roaming collection state
        [SortingGrid("RoamingCollectionState", IsVisible = false)]
        public EState RoamingCollectionState => _model.RoamingCollectionState;
        /// <summary>
        /// Same local-time format as LastConnection; empty when no end time is set.
        /// </summary>
        [SortingGrid("RoamingCollectionEndDateTime", IsVisible = false)]
        public string RoamingCollectionEndDateTime => _model.RoamingCollectionEndDateTime_Utc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";

        // Product syslog collection state
        [SortingGrid("SyslogCollectionState", IsVisible = false)]
        public EState SyslogCollectionState => _model.SyslogCollectionState;
        /// <summary>
        /// Same local-time format as LastConnection; empty when no end time is set.
        /// </summary>
        [SortingGrid("SyslogCollectionEndDateTime", IsVisible = false)]
        public string SyslogCollectionEndDateTime => _model.SyslogCollectionEndDateTime_Utc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";


    }

    /// <summary>
    /// Exposes the three per-role interface counts; ProductRoleFilterTag treats a count above 0 as
    /// having that role.
    /// </summary>
    public class ProductWirelessRoleVM
    {
        /// <summary>
        /// Holds the same DTO reference as the owning ProductVM, so the counts stay current.
        /// </summary>
        ProductDTO _model { get; set; }

        public int AccessPointWirelessInterfacesNumber => _model.AccessPointWirelessInterfacesNumber;
        public int MeshWirelessInterfacesNumber => _model.MeshWirelessInterfacesNumber;
        public int ClientWirelessInterfacesNumber => _model.ClientWirelessInterfacesNumber;
        public ProductWirelessRoleVM(ProductDTO dto)
        {
            _model = dto;
        }
    }

    /// <summary>
    /// Read-only pass-through of a wireless element's radio settings; the transmit power may be
    /// null.
    /// </summary>
    public class WirelessElementVM
    {
        private WirelessElementDTO _model;

        public WirelessElementVM(WirelessElementDTO dTO)
        {
            _model = dTO;
        }
        public EBand Band => _model.Band;
        public EWiFiMode WiFiMode => _model.WiFiMode;
        public EChannelWidth ChannelWidth => _model.ChannelWidth;
        public int PrimaryChannel => _model.PrimaryChannel;
        public int? MaximalTransmitPower_dBm => _model.MaximalTransmitPower_dBm;
    }

    /// <summary>
    /// Turns a wireless interface DTO into display labels, using "-" wherever status data is absent
    /// or a placeholder.
    /// </summary>
    public class WirelessInterfaceVM
    {
        /// <summary>
        /// Placeholder shown for any absent or unusable wireless status value.
        /// </summary>
        private const string DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA = "-";
        private WirelessInterfaceDTO _model;

        /// <summary>
        /// Returns the wrapped DTO instance itself.
        /// </summary>
        public static explicit operator WirelessInterfaceDTO(WirelessInterfaceVM vm) => vm._model;

        public WirelessInterfaceVM(WirelessInterfaceDTO dTO)
        {
            _model = dTO;
        }
        public int Id => _model.Id;
        public int ElementId => _model.WirelessElementId;
        public string Ssid => _model.Ssid;
        public string ProductId => _model.ProductId;
        /// <summary>
        /// Colons are stripped only for the comparison. A null status or an all-zero address such
        /// as "00:00:00:00:00:00" shows "-"; otherwise the address is returned with its colons.
        /// </summary>
        public string BSsid => _model.CurrentStatus?.BSsid.Replace(":","") is string ssid && ssid != "000000000000" ? _model.CurrentStatus.BSsid : DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA;
        /// <summary>
        /// A null, zero or negative channel shows "-". For example, 36 gives "36".
        /// </summary>
        public string ChannelLabel => _model.CurrentStatus?.PrimaryChannel is int primaryChannel && primaryChannel > 0 ? primaryChannel.ToString() : DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA;
        public string SecurityLabel => _model.SecurityMode.GetDescription();
        public string RoleLabel => _model.Role.GetDescription();
        public string StateLabel
        {
            get
            {
                // Without a current status, every role shows "-".
                if (_model.CurrentStatus is null)
                {
                    return DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA;
                }
                switch (_model.Role)
                {
                    case EWirelessRole.AccessPoint:
                    case EWirelessRole.WdsMaster:
                        // Access points and WDS masters show the client count: a negative count
                        // gives "-", 0 or 1 uses the singular ("1 Client connected"), and 5 gives
                        // "5 Clients connected".
                        return _model.CurrentStatus.AssociatedClientsNumber is int clientNb
                            ? clientNb switch
                            {
                                <0 => DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA,
                                <=1 => $"{_model.CurrentStatus.AssociatedClientsNumber} Client connected",
                                _ => $"{_model.CurrentStatus.AssociatedClientsNumber} Clients connected",
                            } : $"{_model.CurrentStatus.AssociatedClientsNumber} Clients connected";

                    case EWirelessRole.Client:
                        // A client shows its signal strength only above -110 dBm, for example -65
                        // gives "-65 dBm". A signal of -110 or lower, or a null signal, gives "-".
                        return _model.CurrentStatus.Signal_dBm is int signalDbm && signalDbm > -110
                            ? $"{_model.CurrentStatus.Signal_dBm} dBm" : DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA;

                    case EWirelessRole.Mesh:
                        // Mesh shows the peer count: 0 gives "-", 1 gives "1 Peer connected", and
                        // any other value uses the plural, for example 3 gives "3 Peers
                        // connected".
                        return _model.CurrentStatus.AssociatedClientsNumber is int clientNb2
                            ? clientNb2 switch
                            {
                                0 => DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA,
                                1 => $"{_model.CurrentStatus.AssociatedClientsNumber} Peer connected",
                                _ => $"{_model.CurrentStatus.AssociatedClientsNumber} Peers connected",
                            } : $"{_model.CurrentStatus.AssociatedClientsNumber} Peers connected";

                    // Roles without a specific label, including any unlisted enum value, show "-".
                    default:
                        return DISPLAYED_TEXT_FOR_MISSING_WIRELESS_DATA;
                }
            }
        }

        public EWirelessRole Role => _model.Role;
        public string ChartColor => _model.ChartColor;
    }

}
