using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    /// <summary>
    /// Starts or stops high volume collection of one data type, selected by State.
    /// </summary>
    public class HighVolumeDataCollectionRequestData
    {
        #region Properties

        public EHighVolumeDataType DataType { get; set; }
        public EState State { get; set; }

        // A Json Object containing collect options depending on HV data type requested
        public object? Options { get; set; }
        #endregion
    }
}
