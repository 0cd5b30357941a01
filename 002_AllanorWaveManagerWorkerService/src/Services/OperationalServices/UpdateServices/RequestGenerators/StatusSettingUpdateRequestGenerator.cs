/*
 * Builds a status settings update request whose data comes from the two interval values handed to
 * the constructor, not from the update's own data. The update supplies only the Id and type.
 * GetUpdateRequestAsync copies the intervals into a single request-data object and always returns
 * a generated result. The caller therefore decides which interval values are sent.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class StatusSettingUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly StatusSettingUpdate _statusSettingUpdate;
        /// <summary>
        /// Sent as SamplingInterval_S.
        /// </summary>
        private readonly int _productStatusCollectionInterval_S;
        /// <summary>
        /// Sent as OutputInterval_S.
        /// </summary>
        private readonly int _productStatusTransferInterval_S;

        /* ********************************************************************/
        public Update Update { get { return _statusSettingUpdate; } }
        public string Name { get { return "Status settings update"; } }

        /* ********************************************************************/
        public StatusSettingUpdateRequestGenerator(
            StatusSettingUpdate statusSettingUpdate,
            int productStatusCollectionInterval_S,
            int productStatusTransferInterval_S)
        {
            _statusSettingUpdate = statusSettingUpdate;
            _productStatusCollectionInterval_S = productStatusCollectionInterval_S;
            _productStatusTransferInterval_S = productStatusTransferInterval_S;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // Values pass through unchanged: a collection interval of 10 and a transfer interval
            // of 60 give SamplingInterval_S = 10 and OutputInterval_S = 60. Zero or negative
            // values are not rejected here.
            StatusSettingUpdateRequestData updateRequestData = new StatusSettingUpdateRequestData()
            {
                SamplingInterval_S = _productStatusCollectionInterval_S,
                OutputInterval_S = _productStatusTransferInterval_S,
            };

            // Always reports success, since nothing above can fail.
            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest()
                {
                    Id = _statusSettingUpdate.Id,
                    Type = _statusSettingUpdate.UpdateType,
                    Data = updateRequestData
                }
            };
        }
    }
}
