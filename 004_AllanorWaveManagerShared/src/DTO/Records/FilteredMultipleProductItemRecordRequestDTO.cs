/*
 * Bundles several single-item record filters into one request, each with its own item type, item
 * id and optional UTC range.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    public class FilteredMultipleProductItemRecordRequestDTO
    {
        #region Properties

        /// <summary>
        /// Filitered product item record requests
        /// </summary>
        public List<FilteredProductItemRecordRequestDTO> FilteredProductItemRecordRequests { get; set; }

        #endregion
    }
}
