using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining the filter update
/// </summary>
/// <typeparam name="TEnum"></typeparam>
public class TUpdateFilter<TEnum> where TEnum : Enum
{
    /// <summary>
    /// Key to filter allowing to apply update when value comparision is verified.
    /// </summary>
    public TEnum Key { get; set; } = default!;
    /// <summary>
    /// Value to filter allowing to apply update when comparison with the key value is verified.
    /// </summary>
    public required string Value { get; set; }
    /// <summary>
    /// Conditional operator between key and value.
    /// The default value is =.
    /// </summary>
    public EUpdateFilterConditionalOperator ConditionalOperator { get; set; } = EUpdateFilterConditionalOperator.Equals;
}
