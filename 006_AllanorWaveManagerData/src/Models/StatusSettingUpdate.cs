using Allanor.WaveManager.Data.Models.Updates;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a status setting update.
    /// </summary>
    public class StatusSettingUpdate : Update
    {
        #region Properties

        /// <summary>
        /// <see cref="StatusSettingUpdateData"/>
        /// Abstract update data.
        /// </summary>
        public StatusSettingUpdateData Data { get; set; }

        #endregion
    }
}
