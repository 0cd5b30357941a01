/*
 * Common base for status samples: each carries a production time read back with UTC kind and must
 * say whether it equals another sample of its own type.
 */
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Data.Models.Statuses;
public abstract class BaseStatusModel<T>
{
	#region Properties

	private DateTime _productionDateTime_Utc;
	public DateTime ProductionDateTime_Utc
	{
		get => _productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc);
		set => _productionDateTime_Utc = value;
	}

	#endregion

	#region Methods

	public abstract bool IsStatusEquals(T status);

	#endregion
}
