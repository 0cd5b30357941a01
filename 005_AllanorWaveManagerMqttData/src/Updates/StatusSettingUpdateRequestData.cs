/*
 * Status reporting settings: sampling and output intervals as plain ints that default to 0 when
 * absent.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class StatusSettingUpdateRequestData
    {
        #region Properties

        public int SamplingInterval_S { get; set; }
        public int OutputInterval_S { get; set; }
        #endregion
    }
}
