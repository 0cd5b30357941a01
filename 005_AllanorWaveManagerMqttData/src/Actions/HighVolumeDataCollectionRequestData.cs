/*
 * Switches collection of one high-volume data type to the given state. Options is untyped, so a
 * reader must know from DataType which options object to expect.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    public class HighVolumeDataCollectionRequestData : IActionRequestData
    {
        public EHighVolumeDataType  DataType { get; set; }
        public EState               State { get; set; }
        public object?              Options { get; set; }
    }
}
