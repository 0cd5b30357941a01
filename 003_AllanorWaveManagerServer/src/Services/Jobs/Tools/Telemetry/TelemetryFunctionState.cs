/*
 * Holds one decoded wireless entry. The same shape serves wireless-state, association and roaming
 * entries, and fields whose tags were absent keep their defaults. ProductionDateTime_Utc comes
 * from the product, and ReceptionDateTime_Utc is that time shifted by the datagram's clock offset.
 */
using Allanor.WaveManager.Shared.Enums;


namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryFunctionState
    {
        public DateTime ProductionDateTime_Utc { get; set; } // RECEIVED BY PRODUCT

        public DateTime ReceptionDateTime_Utc { get; set; } // RECEIVED BY SERVER

        //
        // Configuration
        //
        public int Noise { get; set; }

        public string Ssid { get; set; }

        public string BSsid { get; set; }

        public string Name { get; set; } // Lib

        public string PhysicalName { get; set; }

        public string PhysicalLabel { get; set; }

        public ETypeRole Role { get; set; }

        public int Channel { get; set; } // as set

        public EFunctionSecurity Security { get; set; }

        //
        // Operation
        //
        public int AssociationsNumber { get; set; }

        public int SignalPrct { get; set; }

        /// <summary>
        /// Always true for association entries; otherwise true only when Connection_State decoded
        /// to 9.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Filled by either the Signal_dBm tag or the Signal_Level tag.
        /// </summary>
        public int Signal_dBm { get; set; } // Signal

        public string MACAddress { get; set; } // MAC

        public int Snr_dB { get; set; } // SNR

        public int Frequency_Mhz { get; set; } // MHz

        public int SignalQuality { get; set; } // Quality

        public int Throughput_Kbps { get; set; } // Est.Throughput

        public ERoamingType RoamingType { get; set; }
    }
}
