/*
 * Abstract view model that wraps a ProductDTO and the client settings for display in product
 * grids. Every text or state property reads the wrapped model on each access and falls back to an
 * empty string, zero, false or a default enum value when the model or its CurrentStatus is null.
 * Colours and the configuration icon are worked out on each read by static ClientSettingService
 * helpers from the current state and the stored settings. Role and GnssStatus are sub view models
 * built once in the constructor from the same DTO. An explicit cast returns the wrapped DTO.
 */
using System;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.SortableItems;


namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{

    public abstract class ProductVMBase : IIsSelectable, IHasIp, IHasVersion, IHasFirmware
    {
        #region champs
        /// <summary>
        /// Shared with derived classes; the computed properties reread it each time, but Role and
        /// GnssStatus keep the DTO they were built with, so reassigning this field leaves them on
        /// the old one.
        /// </summary>
        protected ProductDTO _model;
        protected ClientSettingDTO _clientSettingDTO;
        #endregion
        #region Properties
        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model?.Id ?? string.Empty;
        public string Model => _model?.Model ?? string.Empty;
        public string UniqueId => _model?.Id ?? string.Empty;
        public string Description => _model?.Description ?? string.Empty;
        public string IPAddress => _model?.CurrentStatus?.DefaultIPAddress ?? string.Empty;
        public string Hostname => _model?.Hostname ?? string.Empty;
        public string GroupLabel => _model?.GroupName ?? string.Empty;
        
        public ProductWirelessRoleVM Role { get; protected set; }
        public ProductGnssVM GnssStatus { get; protected set; }
        /// <summary>
        /// A null model or CurrentStatus yields NoState; otherwise the main state comes from the
        /// ConfigurationStates collection.
        /// </summary>
        public EProductConfigurationState MainConfigurationState => _model?.CurrentStatus?.ConfigurationStates.GetMainConfigurationState() ?? EProductConfigurationState.NoState;
        [SortingGrid("State", IsVisible = false)]
        public EProductState State => _model?.CurrentStatus?.State ?? EProductState.NotAvailable;
        [SortingGrid("WarningStates", IsVisible = false)]
        public EProductWarningState WarningStates => _model?.CurrentStatus?.WarningStates ?? EProductWarningState.NoWarningState;

        [SortingGrid("ProductConfigurationStateIcon", IsVisible = false)]
        public string ProductConfigurationStateIcon => ClientSettingService.GetProductConfigurationStateIcon(MainConfigurationState) ?? string.Empty;
        [SortingGrid("ProductStateColor", IsVisible = false)]
        public string ProductStateColor => ClientSettingService.GetProductStateColor(_clientSettingDTO, _model?.CurrentStatus?.State ?? EProductState.NotAvailable) ?? string.Empty;
        [SortingGrid("ProductConfigurationStateColor", IsVisible = false)]
        public string ProductConfigurationStateColor => ClientSettingService.GetProductConfigurationStateColor(_clientSettingDTO, MainConfigurationState) ?? string.Empty;
        [SortingGrid("LastConnection", IsVisible = false)]
        public string LastConnection => _model?.CurrentStatus?.LastDetectionDateTime_Utc?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
        [SortingGrid("Code", IsVisible = false)]
        public int Code => _model?.Code ?? 0;
        [SortingGrid("IsReachable", IsVisible = false)]
        public bool IsReachable => _model?.CurrentStatus?.State == EProductState.Online;
        /// <summary>
        /// Virtual so that derived view models can report a version or firmware id from another
        /// source.
        /// </summary>
        public virtual string Version => _model?.FirmwareVersion ?? string.Empty;
        public virtual string FirmwareId => _model?.FirmwareId ?? string.Empty;
        #endregion

        public ProductVMBase(ProductDTO model, ClientSettingDTO clientSettingDTO)
        {
            _model = model;
            _clientSettingDTO = clientSettingDTO;
            Role = new ProductWirelessRoleVM(model);
            GnssStatus = new ProductGnssVM(model);
        }
        
        /// <summary>
        /// Hands back the wrapped DTO itself, not a copy; casting a null view model throws because
        /// the field is read on a null reference.
        /// </summary>
        public static explicit operator ProductDTO(ProductVMBase vm) => vm._model;
    }
}
