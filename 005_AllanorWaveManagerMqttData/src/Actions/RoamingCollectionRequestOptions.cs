namespace Allanor.WaveManager.MqttData.Actions
{
    /// <summary>
    /// Options for roaming collection: a top access point limit and a Delay_M value.
    /// </summary>
    public class RoamingCollectionRequestOptions
    {
        public int MaximumTopAccessPoints { get; set; }
        public int Delay_M { get; set; }
    }
}
