/*
 * Log query that adds the paging of IndexedContentRequestDTO to filters by product, UTC time range
 * and keywords.
 */
using System;
using Allanor.WaveManager.Shared.DTO.Indexed;

namespace Allanor.WaveManager.Shared.DTO.Logging
{
    public class FilteredIndexedLogRequestDTO : IndexedContentRequestDTO
    {
        public string? ProductId { get; set; }
        public DateTime? FromDateTime_Utc { get; set; }
        public DateTime? ToDateTime_Utc { get; set; }
        public string Keywords { get; set; }

        /// <summary>
        /// Copies the four filter fields into a FilteredLogRequestDTO and drops the inherited
        /// paging fields, so the same filter can be reused where no paging applies.
        /// </summary>
        public FilteredLogRequestDTO GetFiletredRequest()
        {
            return new FilteredLogRequestDTO()
            {
                ProductId = ProductId,
                FromDateTime_Utc = FromDateTime_Utc,
                ToDateTime_Utc = ToDateTime_Utc,
                Keywords = Keywords
            };
        }
    }
}
