using Allanor.WaveManager.Data.Models.Updates;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a reset to factory update.
    /// </summary>
    public class ResetToFactoryUpdate : Update
    {
        #region Properties

        /// <summary>
        /// <see cref="ResetToFactoryUpdateData"/>
        /// Abstract update data.
        /// </summary>
        public ResetToFactoryUpdateData Data { get; set; }

        /// <summary>
        /// Determines if the update needs the Product to restart.
        /// </summary>
        [NotMapped]
        public override bool NeedsReboot => true;

        #endregion
    }
}
