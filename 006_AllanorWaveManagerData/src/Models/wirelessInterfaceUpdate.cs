/*
 * Update that targets wireless interfaces picked by a list of filters joined with one logical
 * operator, and carries the interface settings to set on them.
 */
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models
{
	public class WirelessInterfaceUpdate : Update
	{
		#region Properties

		public List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>> Filters { get; set; }
		public EUpdateFilterLogicalOperator FilterLogicalOperator { get; set; }

		public WirelessInterfaceUpdateData Data { get; set; }

		#endregion
	}
}
