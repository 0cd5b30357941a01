/*
 * Holds six database compaction options: four delete switches for record kinds, a keep-history
 * flag and the number of days of history to keep.
 */
namespace Allanor.WaveManager.Shared.DTO.Database;

public class DatabaseCompactRequestDTO
{
    public bool IsDeleteUnreachableProductsEnabled { get; set; }
    public bool IsDeleteUnkownProductsEnabled { get; set; }
    public bool IsDeleteSyslogsEnabled { get; set; }
    public bool IsDeleteNotificationsEnabled { get; set; }
    public bool IsHistoryKept { get; set; }
    public int DaysNumberToKeepHistory { get; set; }
}
