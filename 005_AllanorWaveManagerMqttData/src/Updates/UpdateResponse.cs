/*
 * Result of one update command, keyed by its Id, with an ECommanState and an optional error
 * message.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class UpdateResponse
    {
        #region Properties

        public int Id { get; set; }
        public ECommanState State { get; set; }
        public string? ErrorMessage { get; set; }
        #endregion
    }
}
