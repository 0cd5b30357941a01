using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a wireless interface update to apply with the same value for the set of products.
/// </summary>
public class SharedFilteredWirelessInterfaceUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// List of filters applied to select products.
    /// </summary>
    public List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>> Filters { get; set; }
    /// <summary>
    /// Logical operator between filters.
    /// The default value is AND.
    /// </summary>
    public EUpdateFilterLogicalOperator FilterLogicalOperator { get; set; } = EUpdateFilterLogicalOperator.And;
    /// <summary>
    /// Data to be update on the wireless interface
    /// </summary>
    public WirelessInterfaceUpdateRequestDTO Data { get; set; }
    
    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing; the filters select the products and this one value is
        // applied to all of them.
        return Data;
    }
}
