using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a wireless element update to apply with the same value for the set of products.
/// </summary>
public class SharedFilteredWirelessElementUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// List of filters applied to select products.
    /// </summary>
    public List<TUpdateFilter<EUpdateWirelessElementFilterKey>> Filters { get; set; }
    /// <summary>
    /// Logical operator between filters.
    /// The default value is AND.
    /// </summary>
    public EUpdateFilterLogicalOperator FilterLogicalOperator { get; set; } = EUpdateFilterLogicalOperator.And;
    /// <summary>
    /// Data to be update on the wireless element
    /// </summary>
    public WirelessElementUpdateRequestDTO Data { get; set; }
    
    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing, so callers that apply the shared data must check it
        // first.
        return Data;
    }
}
