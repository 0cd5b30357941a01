using System.Text.Json.Nodes;

namespace Allanor.WaveManager.MqttData.Statuses
{
    /// <summary>
    /// This class directly fits with the root of received statuses messages, containing productId, messageOrder and the rest is set as an array of objects
    /// </summary>
    public class GenericProductStatus
    {
        #region Properties

        public string? ProductId { get; set; }
        public int MessageOrder {  get; set; }
        // The rest of the message is equivalent to the data of an array that we want to get as raw
        public List<JsonObject> Data {  get; set; }
        #endregion
    }
}
