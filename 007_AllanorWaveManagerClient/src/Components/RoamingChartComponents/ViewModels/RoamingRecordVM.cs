/*
 * Holds one roaming record for a chart: when it was produced and received in UTC, its roaming
 * type, the BSsid and its chart colour, and an optional signal in dBm.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.RoamingChartComponents.ViewModels
{
    public class RoamingRecordVM
    {
        #region Properties

        public DateTime ProductionDateTime_Utc { get; set; }
        public DateTime ReceptionDateTime_Utc { get; set; }
        public ERoamingType Type { get; set; }

        public string BSsid { get; set; }
        public string BSsidChartColor { get; set; }


        public int? Signal_dBm { get; set; }
        #endregion
    }
}
