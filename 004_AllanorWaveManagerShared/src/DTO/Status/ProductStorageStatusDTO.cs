/*
 * Reports a product's byte sizes, with an optional per-EBigDataType byte breakdown that stays null
 * unless it is filled.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class ProductStorageStatusDTO
{
    public long LicensiedDataSize_B { get; set; }
    public long AvailableDataSize_B { get; set; }
    public Dictionary<EBigDataType, long>? BigDataType2ByteSizes { get; set; } = null;
    public DateTime LastUpdateDateTime_Utc { get; set; }
}
