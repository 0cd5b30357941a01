/*
 * Builds the request for a reset to factory settings, which carries only the update's Id and type
 * and no Data. GetUpdateRequestAsync has nothing to await or validate, so it always returns a
 * generated result in a task that has already completed.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class ResetToFactoryUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly ResetToFactoryUpdate _resetToFactoryUpdate;

        /* ********************************************************************/
        public Update Update { get { return _resetToFactoryUpdate; } }
        public string Name { get { return "Reset to factory update"; } }

        /* ********************************************************************/
        public ResetToFactoryUpdateRequestGenerator(
            ResetToFactoryUpdate resetToFactoryUpdate)
        {
            _resetToFactoryUpdate = resetToFactoryUpdate;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // Data is left at its default, so the receiver has only the Id and the update type to
            // act on.
            UpdateRequest updateRequest = new UpdateRequest
            {
                Id = _resetToFactoryUpdate.Id,
                Type = _resetToFactoryUpdate.UpdateType,
            };

            // There is no failure path, so ErrorMessage is never set here.
            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = updateRequest
            };
        }
    }
}
