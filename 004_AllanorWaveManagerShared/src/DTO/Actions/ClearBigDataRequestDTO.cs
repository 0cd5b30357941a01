/*
 * Asks to clear stored big data of the listed types for one product, limited to data before a
 * cutoff time.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class ClearBigDataRequestDTO
    {
        public List<EBigDataType> BigDataTypes { get; set; }

        /// <summary>
        /// Named as UTC, so callers should convert local times before setting it.
        /// </summary>
        public DateTime PriorToDateTime_Utc { get; set; }
        /// <summary>
        /// Concerns a unique product
        /// </summary>
        public string ProductId { get; set; }
    }
}
