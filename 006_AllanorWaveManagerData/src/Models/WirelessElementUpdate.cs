using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using System.Collections.Generic;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a wireless element update.
    /// </summary>
    public class WirelessElementUpdate : Update
    {
        #region Properties

        /// <summary>
        /// Filters associated with the update if the update contains filters.
        /// </summary>
        public List<TUpdateFilter<EUpdateWirelessElementFilterKey>> Filters { get; set; }

        /// <summary>
        /// <see cref="EUpdateFilterLogicalOperator"/>
        /// Logical operator between filters for the update if it contains filters.
        /// </summary>
        public EUpdateFilterLogicalOperator FilterLogicalOperator { get; set; }

        /// <summary>
        /// <see cref="WirelessElementUpdateData"/>
        /// Abstract update data.
        /// </summary>
        public WirelessElementUpdateData Data { get; set; }

        #endregion
    }
}
