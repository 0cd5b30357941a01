/*
 * Declares a named generator that asynchronously builds an UpdateRequestGenerationResult from the
 * Update it exposes.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators
{
    public interface IUpdateRequestGenerator
    {
        /// <summary>
        /// Update from which request is generated
        /// </summary>
        public Update Update { get; }

        public string Name { get; }

        public Task<UpdateRequestGenerationResult> GetUpdateRequestAsync ();
    }
}
