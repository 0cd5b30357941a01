using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    /// <summary>
    /// One update command; Id links it to the UpdateResponse with the same Id.
    /// </summary>
    public class UpdateRequest
    {
        #region Properties

        public int Id { get; set; }
        public EUpdateType Type { get; set; }

        /// <summary>
        /// A Json Object containing data depending on the update type
        /// </summary>
        public object? Data { get; set; }
        #endregion
    }
}
