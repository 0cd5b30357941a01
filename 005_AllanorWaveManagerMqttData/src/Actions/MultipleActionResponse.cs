/*
 * Groups the ActionResponse results of a batch with a product id. Id is a string here.
 */
namespace Allanor.WaveManager.MqttData.Actions
{
    public class MultipleActionResponse
    {
        public string? ProductId { get; set; }
        public string? Id { get; set; }
        public ActionResponse[]? ActionResults { get; set; }
    }
}
