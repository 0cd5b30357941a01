/*
 * One syslog message from a product, with its facility, severity and text, keeping both its
 * production time and its reception time in UTC.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.Logging
{
    public class SyslogDTO
    {
        public int Id { get; set; }
        public string ProductId { get; set; }
        public ESyslogFacility Facility { get; set; }
        public ESyslogSeverityLevel SeverityLevel { get; set; }
        public string TextLog { get; set; }
        public DateTime ProductionDateTime_Utc { get; set; }
        public DateTime ReceptionDateTime_Utc { get; set; }
    }
}
