using Allanor.WaveManager.Data.Models.RoamingDatas;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a roaming record.
    /// </summary>
    [Table(nameof(RoamingRecord))]
    public class RoamingRecord : BaseProductBigDataModel
    {
        #region Properties

        /// <summary>
        /// <see cref="RoamingAccessPointData"/>
        /// Best compatibles access points.
        /// </summary>
        public List<RoamingAccessPointData> TopAccessPoints { get; set; }

        /// <summary>
        /// Compatible access points number.
        /// </summary>
        public int CompatibleAccessPointsNumber { get; set; }

        /// <summary>
        /// Incompatible access points number.
        /// </summary>
        public int IncompatibleAccessPointsNumber { get; set; }

        /// <summary>
        /// Identifier of the wireless interface that roaming.
        /// </summary>
        public int WirelessInterfaceId { get; set; }

        #endregion
    }
}
