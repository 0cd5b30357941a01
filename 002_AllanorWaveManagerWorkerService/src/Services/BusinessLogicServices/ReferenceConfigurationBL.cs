/*
 * Creates reference configuration records, either plain configuration files or templates that also
 * carry customizable product data, in the operational repository. It also fetches them by id.
 * After each successful insert, a ReferenceConfigurationUpdated inter-service signal is broadcast
 * to all services so they can react to the change. The add methods return the new record's id, or
 * null after logging any exception raised while building, inserting or signalling. The logger and
 * localizer are typed by GroupBL, so their log category and resource lookups belong to that class
 * rather than this one.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using System.Text.Json;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Data.Models.CustomizableData;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class ReferenceConfigurationBL : IWmWorkerBL
    {
        private readonly ILogger<GroupBL> _logger;
        private readonly IStringLocalizer<GroupBL> _localize;
        private readonly IOperationalRepository _repository;
        private readonly IClientManagerInterface _clientManagerInterface;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        public ReferenceConfigurationBL(ILogger<GroupBL> logger, IStringLocalizer<GroupBL> localize, IOperationalRepository repository, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient, CatalogBL catalogBL)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _clientManagerInterface = clientManagerInterface;
            _interServiceSignalClient = interServiceSignalClient;
        }

        internal void HandleReferenceConfigurationDataChanges()
        {
            // The signal object is built fresh each time. Its own GetId value becomes the message
            // id, and its JSON serialization becomes the payload.
            ReferenceConfigurationUpdatedInterServiceSignal refConfUpdatedInterSer = new ReferenceConfigurationUpdatedInterServiceSignal();
            // The message is tagged with this service's client id from LaunchSettingService. There
            // is no error handling here, so an exception reaches the caller's catch block, which
            // then logs and returns null even though the insert has already happened.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage() { Id = refConfUpdatedInterSer.GetId(), Payload = JsonSerializer.Serialize(refConfUpdatedInterSer), AssociatedClientId = LaunchSettingService.GetClientId() });
        }

        /// <summary>
        /// Returns whatever the repository returns for the id, unchanged. T must derive from
        /// ReferenceConfiguration, so callers can ask for the template subtype directly.
        /// </summary>
        internal T? GetReferenceConfiguration<T>(int id) where T : ReferenceConfiguration
        {
            return _repository.GetById<T>(id);
        }

        /// <summary>
        /// Name and Description are built by concatenation and used as localizer keys. With no
        /// matching resource, IStringLocalizer returns the key text itself, so the name reads like
        /// "RC_" plus the identifier and the UTC date as yyyy-MM-dd.
        /// </summary>
        internal int? AddReferenceConfigurationFile(string productId, string productIdentifier, int productCode, List<int> compatibleProductCodes, string objectKey, string configurationHash, string firmwareVersion)
        {
            try
            {
                ReferenceConfiguration referenceConfiguration = new ReferenceConfiguration()
                {
                    Name = _localize["RC_"+ productIdentifier + "_" + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                    Description = _localize["Product reference configuration file for " + productIdentifier + " on " + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                    Type = EReferenceConfigurationType.ConfigurationFile,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    ProductId = productId,
                    ProductCode = productCode,
                    CompatibleProductCodes = compatibleProductCodes,
                    ObjectKey = objectKey,
                    Hash = configurationHash,
                    FirmwareVersion = firmwareVersion
                };
                // Insert returns the stored entity, and its Id is what the method returns. The
                // change signal is sent only after Insert succeeds, so a failed insert broadcasts
                // nothing.
                ReferenceConfiguration addedReferenceConfiguration = _repository.Insert(referenceConfiguration);
                HandleReferenceConfigurationDataChanges();
                return addedReferenceConfiguration.Id;
            }catch (Exception e)
            {
                _logger.LogError("Cannot add product reference configuration file, error " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Same flow as AddReferenceConfigurationFile. It differs only in its description text, in
        /// the ConfigurationTemplate type and in the attached CustomizableData. It also returns
        /// null on any exception.
        /// </summary>
        internal int? AddReferenceConfigurationTemplate(string productId, string productIdentifier, int productCode, List<int> compatibleProductCodes, string objectKey, string configurationHash, string firmwareVersion, CustomizableProductData customizableData)
        {
            try
            {
                ReferenceConfigurationTemplate referenceConfigurationTemplate = new ReferenceConfigurationTemplate()
                {
                    Name = _localize["RC_" + productIdentifier + "_" + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                    Description = _localize["Product reference configuration template for " + productIdentifier + " on " + DateTime.UtcNow.ToString("yyyy-MM-dd")],
                    Type = EReferenceConfigurationType.ConfigurationTemplate,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    ProductId = productId,
                    ProductCode = productCode,
                    CompatibleProductCodes = compatibleProductCodes,
                    ObjectKey = objectKey,
                    Hash = configurationHash,
                    FirmwareVersion = firmwareVersion,
                    CustomizableData = customizableData
                };
                // The insert comes before the signal, for the same reason as in the file variant.
                ReferenceConfigurationTemplate addedReferenceConfigurationTemplate = _repository.Insert(referenceConfigurationTemplate);
                HandleReferenceConfigurationDataChanges();
                return addedReferenceConfigurationTemplate.Id;
            }
            catch (Exception e)
            {
                _logger.LogError("Cannot add product reference configuration template, error " + e.Message);
                return null;
            }
        }
    }
}
