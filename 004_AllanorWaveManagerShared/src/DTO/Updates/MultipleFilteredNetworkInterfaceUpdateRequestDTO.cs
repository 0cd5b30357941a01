using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a multiple update on multiple network interfaces using filters.
/// </summary>
public class MultipleFilteredNetworkInterfaceUpdateRequestDTO
{
    /// <summary>
    /// List of filters applied to select products.
    /// </summary>
    public List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>> Filters { get; set; }
    /// <summary>
    /// Logical operator between filters.
    /// The default value is AND.
    /// </summary>
    public EUpdateFilterLogicalOperator FilterLogicalOperator { get; set; } = EUpdateFilterLogicalOperator.And;
    /// <summary>
    /// Request datas for a network interface update, for each product.
    /// </summary>
    public required Dictionary<string, NetworkInterfaceUpdateRequestDTO> ProductId2Datas { get; set; }
    /// <summary>
    /// Update prediction date. The default date is now in UTC timezone.
    /// In case the date is past, the update is performed immediatly.
    /// </summary>
    public DateTime? PredictedDateTime_Utc { get; set; }
}
