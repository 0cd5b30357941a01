using Allanor.WaveManager.Data.Models.Updates;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a system update.
    /// </summary>
    public class SystemUpdate : Update
    {
        #region Properties

        /// <summary>
        /// <see cref="SystemUpdateData"/>
        /// Abstract update data. 
        /// </summary>
        public SystemUpdateData Data { get; set; }

        #endregion
    }
}
