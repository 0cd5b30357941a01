using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Product code a product reports in UDAP discovery while it runs its boot loader instead of its
/// firmware (emergency upgrade).
/// </summary>
public enum EProductBootCode
{
    [Description("Upgrading")]
    IsUpgraading = 0,
}
