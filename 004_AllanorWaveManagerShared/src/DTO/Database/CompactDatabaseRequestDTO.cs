/*
 * Carries the options for a database compaction request: which record kinds to delete, and whether
 * history is kept and for how many days.
 */
namespace Allanor.WaveManager.Shared.DTO.Database;

public class CompactDatabaseRequestDTO
{
    public bool IsDeleteUnreachableProductsEnabled { get; set; }
    public bool IsDeleteUnkownProductsEnabled { get; set; }
    public bool IsDeleteSyslogsEnabled { get; set; }
    public bool IsDeleteNotificationsEnabled { get; set; }
    public bool IsHistoryKept { get; set; }
    public int DaysNumberToKeepHistory { get; set; }
}
