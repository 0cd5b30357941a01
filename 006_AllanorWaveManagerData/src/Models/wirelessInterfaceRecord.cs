/*
 * Stores one timestamped measurement of a wireless interface's channel layout and radio quality,
 * mapped to the WirelessInterfaceRecord table, and can merge several measurements into one.
 * Identity, timestamps, channel settings and connection state come from the first record in list
 * order, while client count and radio levels are averaged and rounded. Callers must pass a
 * non-empty list, ordered so that the record whose identity should survive comes first.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
	[Table("WirelessInterfaceRecord")]
	public class WirelessInterfaceRecord : BaseProductBigDataModel
	{
		public string BSsid { get; set; }
		public EChannelWidth ChannelWidth { get; set; }
		public int PrimaryChannel { get; set; }
		public int? PrimaryWideSegment { get; set; }
		public int? SecondaryWideSegment { get; set; }
		public int? SecondaryChannel { get; set; }
		public EConnectionState ConnectionState { get; set; }
		public int? AssociatedClientsNumber { get; set; }
		public int? Signal_dBm { get; set; }
		public int? SignalQuality { get; set; }
		public int? Noise_dBm { get; set; }
		public int? Snr { get; set; }
		public int? Throughput_KBps { get; set; }

		#region Foreign keys

		public int WirelessInterfaceId { get; set; }

		#endregion

		#region Aggregation

		/// <summary>
		/// An empty list makes First() throw InvalidOperationException; the list is not sorted, so
		/// "first" means whatever the caller put first.
		/// </summary>
		public static WirelessInterfaceRecord GetAggregatedValue(List<WirelessInterfaceRecord> wirelessInterfaceRecords)
		{
			// Average over int? skips nulls, so values 10, null and 20 give 15, and a list of only
			// nulls gives null; the average then goes through MathTools.Round. Only the first
			// record's Id is kept, so the other records' ids do not appear in the result.
			return new WirelessInterfaceRecord
			{
				Id = wirelessInterfaceRecords.First().Id,
				ReceptionDateTime_Utc = wirelessInterfaceRecords.First().ReceptionDateTime_Utc,
				ProductionDateTime_Utc = wirelessInterfaceRecords.First().ProductionDateTime_Utc,
				ProductId = wirelessInterfaceRecords.First().ProductId,

				BSsid = wirelessInterfaceRecords.First().BSsid,
				ChannelWidth = wirelessInterfaceRecords.First().ChannelWidth,
				PrimaryChannel = wirelessInterfaceRecords.First().PrimaryChannel,
				PrimaryWideSegment = wirelessInterfaceRecords.First().PrimaryWideSegment,
				SecondaryWideSegment = wirelessInterfaceRecords.First().SecondaryWideSegment,
				SecondaryChannel = wirelessInterfaceRecords.First().SecondaryChannel,
				ConnectionState = wirelessInterfaceRecords.First().ConnectionState,
				AssociatedClientsNumber = MathTools.Round(wirelessInterfaceRecords.Average(record => record.AssociatedClientsNumber)),
				Signal_dBm = MathTools.Round(wirelessInterfaceRecords.Average(record => record.Signal_dBm)),
				SignalQuality = MathTools.Round(wirelessInterfaceRecords.Average(record => record.SignalQuality)),
				Noise_dBm = MathTools.Round(wirelessInterfaceRecords.Average(record => record.Noise_dBm)),
				Snr = MathTools.Round(wirelessInterfaceRecords.Average(record => record.Snr)),
				Throughput_KBps = MathTools.Round(wirelessInterfaceRecords.Average(record => record.Throughput_KBps)),

				WirelessInterfaceId = wirelessInterfaceRecords.First().WirelessInterfaceId
			};
		}

		#endregion
	}
}
