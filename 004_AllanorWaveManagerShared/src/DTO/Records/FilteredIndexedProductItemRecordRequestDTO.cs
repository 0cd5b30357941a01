using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Paged variant of the product item record filter.
    /// </summary>
    public class FilteredIndexedProductItemRecordRequestDTO : IndexedContentRequestDTO
    {
        #region Properties

        /// <summary>
        /// Product item type (e.g: Gnss, CellularElement)
        /// </summary>
        public EProductItemType ProductItemType { get; set; }
        /// <summary>
        /// Product (WAVE) item unique identifier (e.g: First GNSS receiver)
        /// </summary>
        public int ProductItemId { get; set; }
        /// <summary>
        /// Start date time to filtering the chart
        /// </summary>
        public DateTime? FromDateTime_Utc { get; set; }
        /// <summary>
        /// End date time to filtering the chart
        /// </summary>
        public DateTime? ToDateTime_Utc { get; set; }

        #endregion

        /// <summary>
        /// Gets a filtered request object based on the current instance's properties.
        /// </summary>
        /// <returns>A <see cref="FilteredProductItemRecordRequestDTO"/> containing filter
        /// properties copied from this instance.</returns>
        public FilteredProductItemRecordRequestDTO GetFiletredRequest()
        {
            // Copies only the filter fields. The paging fields inherited from
            // IndexedContentRequestDTO are dropped.
            return new FilteredProductItemRecordRequestDTO
            {
                ProductItemType = ProductItemType,
                ProductItemId = ProductItemId,
                FromDateTime_Utc = FromDateTime_Utc,
                ToDateTime_Utc = ToDateTime_Utc
            };
        }
    }
}
