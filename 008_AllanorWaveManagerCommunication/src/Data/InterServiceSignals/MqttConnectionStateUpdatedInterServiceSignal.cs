/*
 * Reports through IsConnected whether the MQTT connection is up; GetId returns the runtime class
 * name.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class MqttConnectionStateUpdatedInterServiceSignal : IInterServiceSignal
{
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name;
    }

    #endregion

    #region Public properties

    public bool IsConnected { get; set; }

    #endregion
}
