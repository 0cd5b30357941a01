/*
 * Sets the timing and the on/off state of each collection kind for the status service, along with
 * a GNSS server address and port. The numbers and states are value types, so unset fields read as
 * 0 or the zero value of EState.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class StatusServiceConfiguration
    {
        public int      SamplingInterval_S { get; set; }
        public int      OutputInterval_S { get; set; }

        public EState   WirelessCollectionState { get; set; }
        public EState   RoamingCollectionState { get; set; }
        public EState   GNSSCollectionState { get; set; }
        public string?  GNSSServerIPAddress { get; set; }
        public int      GNSSServerPort { get; set; }
        public EState   CellularCollectionState { get; set; }
        public EState   SyslogCollectionState { get; set; }
    }
}
