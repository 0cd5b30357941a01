/*
 * A batch of update commands under one integer Id; the array may be null.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class MultipleUpdateRequest
    {
        public int Id {  get; set; }
        public UpdateRequest[]? UpdateCommands { get; set; }
    }
}
