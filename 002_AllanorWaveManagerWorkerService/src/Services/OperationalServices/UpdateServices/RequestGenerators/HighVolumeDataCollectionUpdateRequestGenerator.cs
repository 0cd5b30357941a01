/*
 * Turns a high volume data collection update into an update request by copying the data type,
 * state and options from the update's data. The request carries the update's id and type. Nothing
 * here reports a failure, so the result is always marked as generated.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class HighVolumeDataCollectionUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly HighVolumeDataCollectionUpdate _highVolumeDataCollectionUpdate;

        public Update Update => _highVolumeDataCollectionUpdate;
        /// <summary>
        /// The name is the data type's description followed by " collection update"; a generic name
        /// is used when no update was supplied.
        /// </summary>
        public string Name => _highVolumeDataCollectionUpdate is null ? "High volume data collection setting update" : _highVolumeDataCollectionUpdate.Data.DataType.GetDescription() + " collection update";


        public HighVolumeDataCollectionUpdateRequestGenerator(HighVolumeDataCollectionUpdate highVolumeDataCollectionUpdate)
        {
            _highVolumeDataCollectionUpdate = highVolumeDataCollectionUpdate;
        }

        /// <summary>
        /// Contains no await and completes synchronously.
        /// </summary>
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            HighVolumeDataCollectionUpdateData data = _highVolumeDataCollectionUpdate.Data;
            var requestData = new HighVolumeDataCollectionRequestData()
            {
                DataType = data.DataType,
                State = data.State,
                Options = data.Options!,
            };

            return new UpdateRequestGenerationResult
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest
                {
                    Id = _highVolumeDataCollectionUpdate.Id,
                    Type = _highVolumeDataCollectionUpdate.UpdateType,
                    Data = requestData,
                }
            };
        }
    }
}
