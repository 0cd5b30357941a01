/*
 * Lists the two alarm categories, Trace and Poll, numbered 0 and 1.
 */
namespace Allanor.WaveManager.Shared.Enums;

public enum EAlarmCategory
{
    Trace,
    Poll
}
