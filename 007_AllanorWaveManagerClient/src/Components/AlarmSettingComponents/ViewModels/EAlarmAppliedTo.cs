/*
 * Choices for what an alarm setting covers: every product, a zone or group, or a single product.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels;

public enum EAlarmAppliedTo
{
    [Description("All products")]
    All = 0,
    [Description("A zone/group")]
    ZoneGroup = 1,
    [Description("A product")]
    Product = 3
}
