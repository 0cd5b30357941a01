/*
 * Batch reply from a product: its id, a string batch Id and one result per command.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class MultipleUpdateResponse
    {
        public string? ProductId { get; set; }
        public string? Id { get; set; }
        public UpdateResponse[]? UpdateResults { get; set; }
    }
}
