namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;

/// <summary>
/// Targets a CSV customization row can name; each name is the CSV_TARGET_TYPE of its data view model.
/// </summary>
public enum CsvTargetType
{
    System,
    WirelessElement,
    WirelessInterface,
    NetworkInterface
}
