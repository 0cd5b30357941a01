/*
 * Batches several ActionRequest items under one integer id.
 */
namespace Allanor.WaveManager.MqttData.Actions
{
    public class MultipleActionRequest
    {
        public int Id                   { get; set; }
        public ActionRequest[]? ActionCommands    { get; set; }
    }
}
