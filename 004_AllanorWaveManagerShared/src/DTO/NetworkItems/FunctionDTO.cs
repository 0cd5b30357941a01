/*
 * Describes one function of a network element: role, SSID and BSSID, channel, security, band,
 * association count, isolation flag, optional network id, signal level and chart color. Channel,
 * AssociationsNumber, NetworkId and Signal_dBm are nullable, so an absent value stays distinct
 * from zero, while SignalPrct always holds a number.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems
{
    public class FunctionDTO
    {
        public int Id { get; set; }
		public int Index { get; set; }
		public int ElementId { get; set; }
		public string ProductId { get; set; }
		public ETypeRole Role { get; set; }
		public string Ssid { get; set; }
		public string BSsid { get; set; }
		public int? Channel { get; set; }
		public EFunctionSecurity Security { get; set; }
		public EWifiBandType Band { get; set; }
		public int? AssociationsNumber { get; set; }
		public bool IsIsolatingAP { get; set; }
        public int? NetworkId { get; set; }
        public int SignalPrct { get; set; }
        public int? Signal_dBm { get; set; }

        public string ChartColor { get; set; }
    }
}
