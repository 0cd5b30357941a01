/*
 * Outcome of one request generation: IsGenerated says whether UpdateRequest can be sent; when it
 * is false, ErrorMessage explains why.
 */
using Allanor.WaveManager.MqttData.Updates;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    /* ************************************************************************/
    public class UpdateRequestGenerationResult
    {
        public bool IsGenerated {  get; set; }
        public string ErrorMessage { get; set; }
        public UpdateRequest UpdateRequest { get; set; }
    }
}
