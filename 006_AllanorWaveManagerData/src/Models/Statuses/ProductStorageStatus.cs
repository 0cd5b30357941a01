/*
 * Storage usage of one product: bytes per big-data type, licensed and available space, and a
 * comparison to detect changes.
 */
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Data.Models.Statuses
{
    public class ProductStorageStatus
    {
        public Dictionary<EBigDataType, long> BigDataType2ByteSizes { get; set; } = new Dictionary<EBigDataType, long>();

        /// <summary>
        /// Licensied space use by product
        /// </summary>
        public long LicensiedDataSize_B { get; set; }

        /// <summary>
        /// Availables space use by product
        /// </summary>
        public long AvailableDataSize_B { get; set; }

        /// <summary>
        /// Percentage available data size
        /// </summary>
        [JsonIgnore]
        public int AvailableDataSize_Pr => LicensiedDataSize_B == 0 ? 0 : (int)(AvailableDataSize_B * 100 / LicensiedDataSize_B);

        public DateTime LastUpdateDateTime_Utc { get; set; }

        /// <summary>
        /// Compares only the available size and the per-type byte sizes. The licensed size and the
        /// update time are ignored.
        /// </summary>
        public bool IsStatusEquals(ProductStorageStatus productStorageStatus)
        {
            if (AvailableDataSize_B != productStorageStatus.AvailableDataSize_B) return false;
            if (BigDataType2ByteSizes.Count != productStorageStatus.BigDataType2ByteSizes.Count) return false;
            // Except compares key-value pairs, so after the count check any key or value that
            // differs makes the result false. For example, {A:10} against {A:12} returns false.
            if (BigDataType2ByteSizes.Except(productStorageStatus.BigDataType2ByteSizes).Any()) return false;
            return true;
        }
    }
}
