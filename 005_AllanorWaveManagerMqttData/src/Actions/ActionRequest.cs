/*
 * Describes one action command as an integer id, the action kind, and an untyped payload whose
 * shape depends on the kind.
 */
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class ActionRequest
    {
        public int          Id { get; set; }
        public EActionType  Type { get; set; }
        public object?      Data { get; set; }
    }
}
