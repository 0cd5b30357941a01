namespace Allanor.WaveManager.Shared.DTO.CustomizableData;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that represents customizable element's interface.
/// </summary>
public class CustomizableElementDataDTO
{
    /// <summary>
    /// Get/set the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the type.
    /// </summary>
    public EElementType Type { get; set; }

    /// <summary>
    /// Get/set the state.
    /// </summary>
    public EState State { get; set; }

    /// <summary>
    /// Get/set the label.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Get/set the MTU (Maximum Transfer Unit) in octets
    /// </summary>
    public int? MTU_O { get; set; }
}
