using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.MqttServiceInterfaces;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// DiscoverySettingBL is the business logic class which handles discovery setting operations
    /// </summary>
    public class DiscoverySettingBL : BaseSettingBL<DiscoverySettingBL, DiscoverySetting, DiscoverySettingDTO> 
    {
        /// <summary>
        /// Used to announce discovery setting changes to every other service through SendToAll.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Stored here but never read by any method of this class.
        /// </summary>
        private readonly ISignalRHandlerService _signalRHandlerService;

        /// <summary>
        /// Initializes a new instance of the DiscoverySettingBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="repository">The repository to access data for this instance</param>
        /// <param name="interServiceSignalClient">The interservice signal client to use for this instance</param>
        /// <param name="signalRHandlerService">The signalR handler service to use for this instance</param>
        public DiscoverySettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<DiscoverySettingBL> logger, IStringLocalizer<DiscoverySettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, ISignalRHandlerService signalRHandlerService) 
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _signalRHandlerService = signalRHandlerService;
        }

        /// <inheritdoc />
        public override void HandleSettingChanges()
        {
            // Neet to broadcast updated setting to other services
            var discoverySettingUpdatedInterServiceSignal = new DiscoverySettingUpdatedInterServiceSignal();
            // The payload is the JSON of a new, empty signal object, so receivers learn only that
            // the setting changed and must reload it themselves. AssociatedClientId tags the
            // message with the client that made the change.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage { Id = discoverySettingUpdatedInterServiceSignal.GetId(), Payload = JsonSerializer.Serialize(discoverySettingUpdatedInterServiceSignal), AssociatedClientId = _applicationContext.AssociatedClientId });
        }

        /// <summary>
        /// Always false, so the base class never rejects a discovery setting as a duplicate; any
        /// number of them can be saved.
        /// </summary>
        protected override bool IsSettingAlreadyExit( DiscoverySetting setting)
        {
            // No setting type associated with a DiscoverySetting
            return false;
        }
        
        /// <summary>
        /// The base class works with settings through this key, which is the entity's own Id.
        /// </summary>
        public override int GetSettingId(DiscoverySetting setting)
        {
            return setting.Id;
        }
    }
    
    /// <summary>
    /// DashboardSettingBL is the business logic class which handles dashboard setting operations
    /// </summary>
    public class DashboardSettingBL : BaseSettingBL<DashboardSettingBL, DashboardSetting, DashboardSettingDTO>
    {
        /// <summary>
        /// The only dependency beyond the base class, used just to broadcast the change signal.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        /// <summary>
        /// Initializes a new instance of the DashboardSettingBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="repository">The repository to access data for this instance</param>
        /// <param name="interServiceSignalClient">The interservice signal client to use for this instance</param>
        public DashboardSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<DashboardSettingBL> logger, IStringLocalizer<DashboardSettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient) 
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
        }

        /// <inheritdoc />
        public override void HandleSettingChanges()
        {
            // Neet to broadcast updated setting to other services
            var dashboardSettingUpdatedInterServiceSignal = new DashboardSettingUpdatedInterServiceSignal();
            // Same empty-signal broadcast as the other settings; receivers must read the new
            // dashboard values from storage.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage { Id = dashboardSettingUpdatedInterServiceSignal.GetId(), Payload = JsonSerializer.Serialize(dashboardSettingUpdatedInterServiceSignal), AssociatedClientId = _applicationContext.AssociatedClientId });
        }

        /// <summary>
        /// Dashboard settings are the only kind kept unique: a second setting whose Type matches an
        /// existing row counts as already present. The check looks only at Type, so a setting
        /// compared against its own stored row also reports true.
        /// </summary>
        protected override bool IsSettingAlreadyExit(DashboardSetting setting)
        {
            // Only existence matters here, so taking the first match is enough even if duplicates
            // were already stored.
            var existingSetting = _repository.Where<DashboardSetting>(a => a.Type == setting.Type).FirstOrDefault();
            return existingSetting != null;
        }
        
        public override int GetSettingId(DashboardSetting setting)
        {
            return setting.Id;
        }
    }
    
    /// <summary>
    /// CommandSettingBL is the business logic class which handles command setting operations
    /// </summary>
    public class CommandSettingBL : BaseSettingBL<CommandSettingBL, CommandSetting, CommandSettingDTO>
    {
        /// <summary>
        /// Used to tell other services that the command setting changed.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Stored here but never read by any method of this class.
        /// </summary>
        private readonly ISignalRHandlerService _signalRHandlerService;

        /// <summary>
        /// Initializes a new instance of the CommandSettingBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="repository">The repository to access data for this instance</param>
        /// <param name="interServiceSignalClient">The interservice signal client to use for this instance</param>
        /// <param name="signalRHandlerService">The signalR handler service to use for this instance</param>
        public CommandSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<CommandSettingBL> logger, IStringLocalizer<CommandSettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, ISignalRHandlerService signalRHandlerService) 
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _signalRHandlerService = signalRHandlerService;
        }

        /// <inheritdoc />
        public override void HandleSettingChanges()
        {
            // Neet to broadcast updated setting to other services
            var commandSettingUpdatedInterServiceSignal = new CommandSettingUpdatedInterServiceSignal();
            // The serialized signal carries no setting values, only its Id and the originating
            // client.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage { Id = commandSettingUpdatedInterServiceSignal.GetId(), Payload = JsonSerializer.Serialize(commandSettingUpdatedInterServiceSignal), AssociatedClientId = _applicationContext.AssociatedClientId });
        }

        /// <summary>
        /// Always false, so command settings are never treated as duplicates.
        /// </summary>
        protected override bool IsSettingAlreadyExit(CommandSetting setting)
        {
            // No setting type associated with a CommandSetting
            return false;
        }
        
        public override int GetSettingId(CommandSetting setting)
        {
            return setting.Id;
        }
    }
    
    /// <summary>
    /// CollectSettingBL is the business logic class which handles collect setting operations
    /// </summary>
    public class CollectSettingBL : BaseSettingBL<CollectSettingBL, CollectSetting, CollectSettingDTO> 
    {
        /// <summary>
        /// Used to broadcast collect setting changes to other services.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Lets this server apply collect setting changes itself before the broadcast goes out.
        /// </summary>
        private readonly ICollectServiceInterface _collectServiceInterface;
        /// <summary>
        /// Used only to report whether the message broker is connected.
        /// </summary>
        private readonly IMqttClientServiceInterface _mqttClientServiceInterface;

        /// <summary>
        /// Initializes a new instance of the CollectSettingBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="repository">The repository to access data for this instance</param>
        /// <param name="interServiceSignalClient">The interservice signal client to use for this instance</param>
        /// <param name="collectServiceInterface">The collect service interface to use for this instance</param>
        /// <param name="mqttClientServiceInterface">The MQTT client service interface to use for this instance</param>
        public CollectSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<CollectSettingBL> logger, IStringLocalizer<CollectSettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, ICollectServiceInterface collectServiceInterface, IMqttClientServiceInterface mqttClientServiceInterface)
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _collectServiceInterface = collectServiceInterface;
            _mqttClientServiceInterface = mqttClientServiceInterface;
        }

        /// <inheritdoc />
        public override void HandleSettingChanges()
        {
            // The collect service is told about the change before the broadcast is sent. If this
            // call throws, the signal is never sent and other services keep their old view.
            _collectServiceInterface.HandleCollectSettingChanges(_applicationContext);
            // Neet to broadcast updated setting to other services
            var collectSettingUpdatedInterServiceSignal = new CollectSettingUpdatedInterServiceSignal();
            // Every other service receives an empty change signal tagged with the current client.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage { Id = collectSettingUpdatedInterServiceSignal.GetId(), Payload = JsonSerializer.Serialize(collectSettingUpdatedInterServiceSignal), AssociatedClientId = _applicationContext.AssociatedClientId });
        }

        /// <summary>
        /// Reports only the broker connection flag; all other fields of the service's connection
        /// state are dropped.
        /// </summary>
        public async Task<MqttConnectionStateDTO> GetCurrentMqttConnectionStateDTOAsync()
        {
            var response = new MqttConnectionStateDTO();
            // Asks the collect side for the live broker state instead of using a stored value, so
            // each call costs a round trip.
            var mqttConnectionState = await _mqttClientServiceInterface.GetMqttConnectionStateAsync(_applicationContext);
            response.IsConnected = mqttConnectionState.IsConnected;

            return response;
        }

        /// <summary>
        /// Always false, so collect settings are never rejected as duplicates.
        /// </summary>
        protected override bool IsSettingAlreadyExit(CollectSetting setting)
        {
            // No setting type associated with a CollectSetting
            return false;
        }
        
        /// <summary>
        /// The entity Id serves as the setting's identity for the base class.
        /// </summary>
        public override int GetSettingId(CollectSetting setting)
        {
            return setting.Id;
        }
    }
    
    /// <summary>
    /// ClientSettingBL is the business logic class which handles client setting operations
    /// </summary>
    public class ClientSettingBL : BaseSettingBL<ClientSettingBL, ClientSetting, ClientSettingDTO> 
    {
        /// <summary>
        /// The only extra dependency; it broadcasts client setting changes.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        
        /// <summary>
        /// Initializes a new instance of the ClientSettingBL class
        /// </summary> 
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="repository">The repository to access data for this instance</param>
        /// <param name="interServiceSignalClient">The interservice signal client to use for this instance</param>
        public ClientSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<ClientSettingBL> logger, IStringLocalizer<ClientSettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient) 
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
        }

        /// <inheritdoc />
        public override void HandleSettingChanges()
        {
            // Neet to broadcast updated setting to other services
            var clientSettingUpdatedInterServiceSignal = new ClientSettingUpdatedInterServiceSignal();
            // The empty signal only announces the change, and receivers reload the client settings
            // themselves.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage { Id = clientSettingUpdatedInterServiceSignal.GetId(), Payload = JsonSerializer.Serialize(clientSettingUpdatedInterServiceSignal), AssociatedClientId = _applicationContext.AssociatedClientId });
        }

        /// <summary>
        /// Always false, so client settings are never treated as duplicates.
        /// </summary>
        protected override bool IsSettingAlreadyExit(ClientSetting setting)
        {
            // No setting type associated with a ClientSetting
            return false;
        }
        
        /// <summary>
        /// The base class identifies the setting by the entity Id.
        /// </summary>
        public override int GetSettingId(ClientSetting setting)
        {
            return setting.Id;
        }
    }
}
