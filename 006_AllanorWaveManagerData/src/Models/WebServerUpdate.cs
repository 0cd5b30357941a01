using Allanor.WaveManager.Data.Models.Updates;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a web server update.
    /// </summary>
    public class WebServerUpdate : Update
    {
        #region Properties

        /// <summary>
        /// <see cref="WebServerUpdateData"/>
        /// Abstract update data.
        /// </summary>
        public WebServerUpdateData Data { get; set; }

        #endregion
    }
}
