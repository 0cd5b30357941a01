/*
 * Holds the last known radio state of one client seen on a wireless interface, keyed by product
 * and interface ids; unlike the other status models here it has no base class and no
 * IsStatusEquals.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class AssociatedClientStatus
{
	#region Properties

	public string Ssid { get; set; }
	public string BSsid { get; set; }
	public int Channel { get; set; }
	public int Signal_dBm { get; set; }
	public int? SignalQuality { get; set; }
	public int Noise_dBm { get; set; }
	public int Snr { get; set; }
	public EConnectionState ConnectionState { get; set; }

	private DateTime _lastConnectionDateTime_Utc;
	public DateTime LastConnectionDateTime_Utc
	{
		// The getter passes the stored value through GetKindSpecifiedDateTime with
		// DateTimeKind.Utc, while the setter stores the value as given, so any kind adjustment
		// happens only on read.
		get => _lastConnectionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc);
		set => _lastConnectionDateTime_Utc = value;
	}


	#region Foreign Keys

	public string ProductId { get; set; }
	public int WirelessInterfaceId { get; set; }

	#endregion


	#region Aggregation

	public DateTime LastUpdateDateTime_Utc { get; set; }

	#endregion

	#endregion
}
