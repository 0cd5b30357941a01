/*
 * Reports the outcome of one action: its id, a state, an optional error message and an untyped
 * result payload.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class ActionResponse
    {
        public int          Id { get; set; }
        public ECommanState State { get; set; }
        public string?      ErrorMessage { get; set; }
        public object?      Data { get; set; }
    }
}
