namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Dashboard views; member names match the view ids of DashboardViewAttribute.
/// </summary>
public enum EDashboardViewType
{
    Product,
    WiFi,
    Cellular,
    Network,
    License,
}
