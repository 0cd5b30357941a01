/*
 * Chooses whether status setting updates apply instantly (0, the default) or delayed.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EStatusSettingUpdateMode
{
    [Description("Instantaneous")]
    Instantaneous = 0,

    [Description("Delayed")]
    Delayed = 1,
}
