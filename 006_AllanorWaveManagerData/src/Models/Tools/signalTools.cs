using Allanor.WaveManager.Shared;

namespace Allanor.WaveManager.Data.Models.Tools;
/// <summary>
/// Valid ranges used to reject out-of-range radio and cellular readings.
/// </summary>
public static class SignalTools
{
	#region Const

	public const long MIN_SIGNAL_DBM = -200;
	public const long MAX_SIGNAL_DBM = 0;

	public const long MIN_RSRP_DBM = -200;
	public const long MAX_RSRP_DBM = 0;

	public const long MIN_RSRQ_DB = -50;
	public const long MAX_RSRQ_DB = 0;

	public const long MIN_SINR_DB = -50;
	public const long MAX_SINR_DB = 100;

	#endregion

	#region Methods

	/// <summary>
	/// Normalise un signal:
	/// - Si le signal n'est pas reçu (null), alors la méthode retourne null
	/// - Si le signal est en dehors des intervalles acceptés (dbm, rsrp...), la méthode retourne null
	/// </summary>
	public static int? NormalizeSignalValue(this long? value, long min, long max)
	{
		// Bounds are inclusive, so min and max themselves are kept. Example: -201 with
		// MIN_SIGNAL_DBM gives null.
		if (value == null || value < min || value > max)
		{
			// Signal non normalisable, retourne null
			return null;
		}
		// Cast cannot overflow because every range defined above fits in int.
		return (int)value;
	}

	#endregion
}
