/*
 * Builds a system update request from the stored system update. The hostname, description, NTP
 * server names and NTP port are copied from the update's data into a request-data object. That
 * object is wrapped with the update's Id and type in a result that is always marked as generated.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class SystemUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly SystemUpdate _systemUpdate;

        /* ********************************************************************/
        public Update Update { get { return _systemUpdate; } }
        public string Name { get { return "System update"; } }

        /* ********************************************************************/
        public SystemUpdateRequestGenerator(
            SystemUpdate systemUpdate)
        {
            _systemUpdate = systemUpdate;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // Read once; every field below comes from this object, so a null Data would throw
            // before any request is built.
            SystemUpdateData updateData = _systemUpdate.Data;           
            // Field-for-field copy with no validation or defaults: a null hostname or an empty
            // server list is sent as it is.
            SystemUpdateRequestData updateRequestData = new SystemUpdateRequestData()
            {
                Hostname = updateData.Hostname,
                Description = updateData.Description,
                NTPServerNames = updateData.NTPServerNames,
                NTPServerPort = updateData.NTPServerPort,
            };

            // Id and type link any response back to this stored update.
            UpdateRequest updateRequest = new UpdateRequest
            {
                Id = _systemUpdate.Id,
                Type = _systemUpdate.UpdateType,
                Data = updateRequestData
            };

            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = updateRequest
            };
        }
    }
}
