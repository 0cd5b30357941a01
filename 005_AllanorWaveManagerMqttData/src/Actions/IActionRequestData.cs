namespace Allanor.WaveManager.MqttData.Actions
{
    /// <summary>
    /// Marks the data carried by an action request.
    /// </summary>
    public interface IActionRequestData
    {
    }
}
