/*
 * Tells a group from a zone; Group is 0, so an unset value reads as Group.
 */
namespace Allanor.WaveManager.Shared.Enums;

public enum EGroupType
{
    Group = 0,
    Zone = 1
}
