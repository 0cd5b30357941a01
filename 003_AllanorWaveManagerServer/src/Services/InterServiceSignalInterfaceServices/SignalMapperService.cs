/*
 * Turns signals from the inter-service signal client into SignalR server signals for connected
 * clients. After construction, Initialize registers one handler per inter-service signal type.
 * Each handler parses its payload string with TryDeserialize and, on success, builds the matching
 * server signal and queues it with ISignalRHandlerService.AddSignal, mostly scoped to the incoming
 * associatedClientId. Most handlers forward a bare notification; a few copy fields, map DTOs with
 * AutoMapper, or trim product status by license level. Separately, the constructor hooks the
 * client's reconnect event, which queues a fixed set of data-less notifications to all clients.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Server.Services.SignalMapperServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using AutoMapper;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.InterServiceSignalInterfaceServices
{
    public class SignalMapperService : ISignalMapperService, IInterServiceSignalListener
    {
        /// <summary>
        /// AutoMapper instance used in three handlers: product status, associated client status and
        /// product license, where payload entities become DTOs.
        /// </summary>
        private readonly IMapper _mapper;
        private readonly ILogger<SignalMapperService> _logger;
        /// <summary>
        /// Source of every incoming signal and of the reconnect event. Handlers are only bound once
        /// RegisterInterServiceSignalHandlers runs, but the event handler is bound in the
        /// constructor.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        /// <summary>
        /// Outbound queue toward SignalR clients. Every handler ends in AddSignal, with
        /// associatedClientId on most paths and without it for the user update and reconnect paths.
        /// </summary>
        private readonly ISignalRHandlerService _signalRHandlerService;
        /// <summary>
        /// Consulted only by HandleProductStatusUpdatedInterServiceSignal to cut status data down
        /// to what a product's license level allows.
        /// </summary>
        private readonly ILicensedFeatureManager _licensedFeatureManager;

        public SignalMapperService(IMapper mapper, ILogger<SignalMapperService> logger, IInterServiceSignalClient interServiceSignalClient, ISignalRHandlerService signalRHandlerService, ILicensedFeatureManager licensedFeatureManager)
        {
            _mapper = mapper;
            _logger = logger;
            _interServiceSignalClient = interServiceSignalClient;
            // The event is bound here, not in Initialize, so a reconnect refresh can fire even
            // before any signal handler has been registered.
            _interServiceSignalClient.InterServiceSignalClientReConnected += OnInerServiceSignalClientReConnected;
            _signalRHandlerService = signalRHandlerService;
            _licensedFeatureManager = licensedFeatureManager;
        }

        /// <summary>
        /// Must be called after construction for this service to receive anything. Whether a second
        /// call registers duplicate handlers depends on how the client's RegisterSignalHandler
        /// treats repeats.
        /// </summary>
        public void Initialize()
        {
            RegisterInterServiceSignalHandlers();
        }

        /// <summary>
        /// Binds each payload type to a handler taking (payload string, associatedClientId). The
        /// generic type given here matches the type each handler deserializes to. An inter-service
        /// signal type not listed has no handler in this service.
        /// </summary>
        public void RegisterInterServiceSignalHandlers()
        {
            _interServiceSignalClient.RegisterSignalHandler<DatabaseResetInterServiceSignal>(HandleDatabaseResetInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<UserUpdatedInterServiceSignal>(HandleUserUpdatedInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<CollectSettingUpdatedInterServiceSignal>(HandleCollectSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<DiscoverySettingUpdatedInterServiceSignal>(HandleDiscoverySettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<DashboardSettingUpdatedInterServiceSignal>(HandleDashboardSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<CommandSettingUpdatedInterServiceSignal>(HandleCommandSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ClientSettingUpdatedInterServiceSignal>(HandleClientSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<AccountSettingUpdatedInterServiceSignal>(HandleAccountSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<NotificationSettingUpdatedInterServiceSignal>(HandleNotificationSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<AlarmSettingUpdatedInterServiceSignal>(HandleAlarmSettingUpdatedInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<FirmwareUpdatedInterServiceSignal>(HandleFirmwareUpdatedInterServiceSignal);

            // Registered like the others, but its handler is the only one that also queues a
            // signal when deserialization fails.
            _interServiceSignalClient.RegisterSignalHandler<MqttConnectionStateUpdatedInterServiceSignal>(HandleMqttConnectionStateUpdatedInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<ProductUpdatedInterServiceSignal>(HandleProductUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<PendingProductUpdatedInterServiceSignal>(HandlePendingProductUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ProductStatusUpdatedInterServiceSignal>(HandleProductStatusUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<AssociatedClientUpdatedInterServiceSignal>(HandleAssociatedClientUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<AssociatedClientStatusUpdatedInterServiceSignal>(HandleAssociatedClientStatusUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<GroupUpdatedInterServiceSignal>(HandleGroupUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ReferenceConfigurationUpdatedInterServiceSignal>(HandleReferenceConfigurationUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<UpdateUpdatedInterServiceSignal>(HandleUpdateUpdatedInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<AlarmDesktopNotificationInterServiceSignal>(HandleAlarmDesktopNotificationInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<NotificationUpdatedInterServiceSignal>(HandleNotificationUpdatedInterServiceSignal);

            _interServiceSignalClient.RegisterSignalHandler<LicenseStatusUpdatedInterServiceSignal>(HandleLicenseStatusUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ActivatedLicenseUpdatedInterServiceSignal>(HandleActivatedLicenseUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ProductLicenseUpdatedInterServiceSignal>(HandleProductLicenseUpdatedInterServiceSignal);
            // Follows the same pattern even though the handler name breaks the
            // Handle...InterServiceSignal naming used elsewhere.
            _interServiceSignalClient.RegisterSignalHandler<LocalIPAddressUpdateInterServiceSignal>(HandleLocalIPUpdateSignal);
        }

        /// <summary>
        /// Copies MAC address, new IP address, DHCP flag, status and status details into a
        /// LocalIPAdressUpdateUpdatedServerSignal for the calling client. A payload that fails to
        /// deserialize is dropped without logging.
        /// </summary>
        public void HandleLocalIPUpdateSignal(string signalPayload, string associatedClientId)
        {
            // TryDeserialize returns a success flag, the object and a third element that is
            // discarded here, so the failure detail is lost.
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<LocalIPAddressUpdateInterServiceSignal>();
            if (isDeserializationSucded)
            {
                // The null-forgiving operator relies on a successful deserialization always
                // yielding a non-null object.
                var signal = deserializedObject!;
                var alarmUpdatedServerSignal = new LocalIPAdressUpdateUpdatedServerSignal
                {
                    MACAddress = signal.MACAddress,
                    NewIPAddress = signal.NewIPAddress,
                    IsDhcpEnabled = signal.IsDhcpEnabled,
                    Status = signal.Status,
                    StatusDetails = signal.StatusDetails
                };
                _signalRHandlerService.AddSignal(alarmUpdatedServerSignal, associatedClientId);
            }
        }

        /// <summary>
        /// Forwards both reset flags unchanged. For example, a payload with IsOperationalDataReset
        /// true and IsBigDataReset false produces a server signal with those same two values.
        /// </summary>
        public void HandleDatabaseResetInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<DatabaseResetInterServiceSignal>();
            if (isDeserializationSucded)
            {
                var databaseReset = new DatabaseResetServerSignal
                {
                    IsOperationalDataReset = deserializedObject!.IsOperationalDataReset,
                    IsBigDataReset = deserializedObject!.IsBigDataReset
                };
                _signalRHandlerService.AddSignal(databaseReset, associatedClientId);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this handler calls the AddSignal overload without a client id. It
        /// parses the payload only to validate it and ignores associatedClientId.
        /// </summary>
        public void HandleUserUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<UserUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new UserUpdatedServerSignal());
            }
        }

        /// <summary>
        /// Notification-only pattern shared by most handlers below: the payload is parsed only to
        /// check that it is well formed, and its contents are discarded. Clients receive an empty
        /// server signal naming the area that changed. A malformed payload gives Success false, and
        /// nothing is queued.
        /// </summary>
        public void HandleCollectSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<CollectSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new CollectSettingUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleDiscoverySettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<DiscoverySettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new DiscoverySettingUpdatedServerSignal(), associatedClientId);
            }
        }
        public void HandleDashboardSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<DashboardSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new DashboardSettingUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// The debug line is written before deserialization, so it appears even for payloads that
        /// then fail to parse.
        /// </summary>
        public void HandleCommandSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            _logger.LogDebug("CommandSettingUpdatedInterServiceSignal received ");
            if (signalPayload.TryDeserialize<CommandSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new CommandSettingUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleClientSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<ClientSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new ClientSettingUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleAccountSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<AccountSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new AccountSettingUpdatedServerSignal(), associatedClientId);
            }
        }
        public void HandleNotificationSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<NotificationSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new NotificationSettingUpdatedServerSignal(), associatedClientId);
            }
        }
        public void HandleAlarmSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<AlarmSettingUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new AlarmSettingUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleFirmwareUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<FirmwareUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new FirmwareUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// Carries the connection flag through. On a successful parse, IsConnected is copied as is.
        /// </summary>
        public void HandleMqttConnectionStateUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<MqttConnectionStateUpdatedInterServiceSignal>();
            if (isDeserializationSucded)
            {
                _signalRHandlerService.AddSignal(new MqttConnectionStateUpdatedServerSignal { IsConnected = deserializedObject!.IsConnected }, associatedClientId);
            }
            else
            {
                // A payload that cannot be read is reported as IsConnected false instead of being
                // dropped, so clients see a disconnected state rather than keeping the previous
                // one.
                _signalRHandlerService.AddSignal(new MqttConnectionStateUpdatedServerSignal { IsConnected = false }, associatedClientId);
            }
        }

        /// <summary>
        /// Notification-only. The pending-product handler below behaves the same way.
        /// </summary>
        public void HandleProductUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<ProductUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new ProductUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandlePendingProductUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<PendingProductUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new PendingProductUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// Builds one output item per incoming status, in the incoming order, each keyed by
        /// ProductId.
        /// </summary>
        public void HandleProductStatusUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<ProductStatusUpdatedInterServiceSignal>();
            if (isDeserializationSucded)
            {
                var productStatusUpdatedServerSignal = new ProductStatusUpdatedServerSignal
                {
                    Statuses = []
                };
                foreach (var status in deserializedObject!.Statuses)
                {
                    // Each status goes first through AutoMapper into a ProductStatusDTO, then
                    // through license-based deduction.
                    var productStatus = _mapper.Map<ProductStatusDTO>(status.Status);
                    // The call's result is not assigned, so the item added below is the same
                    // productStatus instance after the call. The deduction uses the feature
                    // manager together with the license level sent alongside that status. For
                    // example, two entries with different license levels are each trimmed by their
                    // own level.
                    productStatus.DeductProductStatusDataUsingProductLicense(_licensedFeatureManager, status.ProductLicenseLevel);
                    productStatusUpdatedServerSignal.Statuses.Add(new ProductStatusServerSignalItem() { ProductId = status.ProductId, Status = productStatus });
                }
                _signalRHandlerService.AddSignal(productStatusUpdatedServerSignal, associatedClientId);
            }
        }

        public void HandleAssociatedClientUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<AssociatedClientUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new AssociatedClientUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// Projects each incoming client status into an item keyed by ClientMacAddress, mapped
        /// through AutoMapper to AssociatedClientStatusDTO. Unlike product status, no license
        /// deduction is applied.
        /// </summary>
        public void HandleAssociatedClientStatusUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<AssociatedClientStatusUpdatedInterServiceSignal>();
            if (isDeserializationSucded)
            {
                _signalRHandlerService.AddSignal(new AssociatedClientStatusUpdatedServerSignal
                {
                    Statuses = [.. deserializedObject!.Statuses.Select(acs => new AssociatedClientStatusServerSignalItem { ClientMacAddress = acs.ClientMacAddress, Status = _mapper.Map<AssociatedClientStatusDTO>(acs.Status) })]
                }, associatedClientId);
            }
        }

        /// <summary>
        /// Notification-only. The reference configuration and update handlers below follow the same
        /// shape.
        /// </summary>
        public void HandleGroupUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<GroupUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new GroupUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleReferenceConfigurationUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<ReferenceConfigurationUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new ReferenceConfigurationUpdatedServerSignal(), associatedClientId);
            }
        }
        public void HandleUpdateUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<UpdateUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new UpdateUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// Copies alarm setting id, product id and description into a desktop-notification server
        /// signal for the calling client. A failed parse queues nothing.
        /// </summary>
        public void HandleAlarmDesktopNotificationInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<AlarmDesktopNotificationInterServiceSignal>();
            if (isDeserializationSucded)
            {
                var signal = deserializedObject!;
                var alarmUpdatedServerSignal = new AlarmDesktopNotificationServerSignal
                {
                    AlarmSettingId = signal.AlarmSettingId,
                    ProductId = signal.ProductId,
                    Description = signal.Description
                };
                _signalRHandlerService.AddSignal(alarmUpdatedServerSignal, associatedClientId);
            }
        }
        /// <summary>
        /// Notification-only. The license status and activated license handlers below behave the
        /// same way.
        /// </summary>
        public void HandleNotificationUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<NotificationUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new NotificationUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleLicenseStatusUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<LicenseStatusUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new LicenseStatusUpdatedServerSignal(), associatedClientId);
            }
        }

        public void HandleActivatedLicenseUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            if (signalPayload.TryDeserialize<ActivatedLicenseUpdatedInterServiceSignal>().Success)
            {
                _signalRHandlerService.AddSignal(new ActivatedLicenseUpdatedServerSignal(), associatedClientId);
            }
        }

        /// <summary>
        /// Forwards the product id with its license mapped to ProductLicenseDTO. The mapping
        /// happens before AddSignal, so a mapping failure would prevent the signal from being
        /// queued.
        /// </summary>
        public void HandleProductLicenseUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            var (isDeserializationSucded, deserializedObject, _) = signalPayload.TryDeserialize<ProductLicenseUpdatedInterServiceSignal>();
            if (isDeserializationSucded)
            {
                var signal = deserializedObject!;
                var productLicenseUpdatedServerSignal = new ProductLicenseUpdatedServerSignal
                {
                    ProductId = signal.ProductId,
                    License = _mapper.Map<ProductLicenseDTO>(signal.License)
                };
                _signalRHandlerService.AddSignal(productLicenseUpdatedServerSignal, associatedClientId);
            }
        }
        /// <summary>
        /// Queues sixteen data-less notifications without a client id, so every client is told that
        /// these areas changed. Signals that need payload data are not replayed here, because no
        /// payload exists on reconnect: database reset, MQTT state, product status, associated
        /// client status, alarm desktop notification, product license and local IP. User updated,
        /// pending product and firmware are not replayed either.
        /// </summary>
        private void OnInerServiceSignalClientReConnected(object? sender, EventArgs e)
        {
            _signalRHandlerService.AddSignal(new CollectSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new DiscoverySettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new DashboardSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new CommandSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new ClientSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new AccountSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new NotificationSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new AlarmSettingUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new ProductUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new AssociatedClientUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new GroupUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new ReferenceConfigurationUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new UpdateUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new NotificationUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new LicenseStatusUpdatedServerSignal());
            _signalRHandlerService.AddSignal(new ActivatedLicenseUpdatedServerSignal());
        }
    }
}
