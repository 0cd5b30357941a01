/*
 * Command outcomes; only Success makes ActionResultDTO.IsDone true, and Failed is the default.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ECommanState
{
    [Description("Failed")]
    Failed = 0,
    [Description("Success")]
    Success = 1,
    [Description("Timeout")]
    Timeout = 2
}
