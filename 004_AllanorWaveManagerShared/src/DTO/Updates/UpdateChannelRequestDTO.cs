/*
 * Asks to move the listed products from one channel number to another, with an optional predicted
 * UTC time.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateChannelRequestDTO
    {
        public int OldChannel { get; set; }
        public int NewChannel { get; set; }
        public string[] ProductIds { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
    }
}
