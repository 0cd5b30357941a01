/*
 * Log filter by optional product, UTC time range and keywords; a null field leaves that filter
 * unset.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Logging
{
    public class FilteredLogRequestDTO
    {
        public string? ProductId { get; set; }
        
        public DateTime? FromDateTime_Utc { get; set; }
        public DateTime? ToDateTime_Utc { get; set; }

        public string? Keywords { get; set; }
    }
}
