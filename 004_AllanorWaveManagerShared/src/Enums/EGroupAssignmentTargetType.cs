/*
 * Names what a group can be assigned to, numbered 1 to 4 without labels; 0 names no member.
 */
namespace Allanor.WaveManager.Shared.Enums;

public enum EGroupAssignmentTargetType
{
    Product = 1,
    PendingProduct = 2,
    Wave = 3,
    Waveconfig = 4,
}
