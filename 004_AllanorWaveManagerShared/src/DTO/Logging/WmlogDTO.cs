/*
 * One application log entry for a product, classified by log type and item, with its description,
 * UTC creation time and user name.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.Logging
{
    public class WmlogDTO
    {
        public int Id { get; set; }
        public string ProductId { get; set; }
        public ELogType Type { get; set; }
        public ELogItem Item { get; set; }
        public string Description { get; set; }
        public DateTime CreationDateTime_Utc { get; set; }
        public string UserName { get; set; }
    }
}
