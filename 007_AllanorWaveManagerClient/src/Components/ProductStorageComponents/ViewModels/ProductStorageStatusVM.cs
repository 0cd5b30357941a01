/*
 * Wraps a storage status DTO for display, deriving used bytes and a whole-number percentage from
 * the licensed and available byte counts. That percentage drives both the color class and the sort
 * order, and the per-type byte map is exposed without zero entries.
 */
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ProductStorageComponents.ViewModels
{
    public class ProductStorageStatusVM : IComparable<ProductStorageStatusVM>
    {
        private ProductStorageStatusDTO _model { get; set; }

        public long LicensiedDataSize_B => _model.LicensiedDataSize_B;
        public long AvailableDataSize_B => _model.AvailableDataSize_B;
        public long UsedDataSize_B => LicensiedDataSize_B - AvailableDataSize_B;
        /// <summary>
        /// Integer division truncates, so 750 used of 1000 gives 75; a licensed size of zero yields
        /// 0 instead of dividing by zero.
        /// </summary>
        public int UsedDataSize_Pr => LicensiedDataSize_B == 0 ? 0 : (int)((UsedDataSize_B * 100) / LicensiedDataSize_B);
        /// <summary>
        /// Builds a new dictionary on every read.
        /// </summary>
        public Dictionary<EBigDataType, long> BigDataType2ByteSizes => _model.BigDataType2ByteSizes
                                                                             .Where(kvp => kvp.Value != 0)
                                                                             .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        public string LastUpdateDateTime
        {
            get
            {
                // Converts the UTC timestamp to local time, then formats it with a 24-hour clock.
                return _model.LastUpdateDateTime_Utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public ProductStorageStatusVM(ProductStorageStatusDTO dto)
        {
            _model = dto;
        }

        /// <summary>
        /// With the truncated percentage, 49 gives bg-success, 50 to 79 gives bg-warning, and 80 or
        /// more gives bg-danger.
        /// </summary>
        public string GetStorageSpaceColorClass()
        {
            if (UsedDataSize_Pr < 50)
            {
                return "bg-success";
            }
            if (UsedDataSize_Pr < 80)
            {
                return "bg-warning";
            }
            return "bg-danger";
        }

        /// <summary>
        /// Reads the unfiltered map, so a stored zero and an absent type both return 0.
        /// </summary>
        public long GetBigDataTypeSize_B(EBigDataType bigDataType)
        {
            if (_model.BigDataType2ByteSizes.ContainsKey(bigDataType))
            {
                return _model.BigDataType2ByteSizes[bigDataType];
            }
            return 0;
        }

        /// <summary>
        /// Orders by used percentage, ascending.
        /// </summary>
        public int CompareTo(ProductStorageStatusVM? other)
        {
            return UsedDataSize_Pr.CompareTo(other.UsedDataSize_Pr);
        }
    }
}
