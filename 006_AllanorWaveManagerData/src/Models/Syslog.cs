using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// This is a per-product log entry stored through BaseProductBigDataModel, with the facility,
    /// the severity and the raw text kept as separate columns.
    /// </summary>
    [Table(nameof(Syslog))]
    public class Syslog : BaseProductBigDataModel
    {
        #region Properties

        /// <summary>
        /// <see cref="ESyslogFacility"/>
        /// Syslog facility.
        /// </summary>
        public ESyslogFacility Facility { get; set; }

        /// <summary>
        /// <see cref="ESyslogSeverityLevel"/>
        /// Syslog severity.
        /// </summary>
        public ESyslogSeverityLevel SeverityLevel { get; set; }

        /// <summary>
        /// Textual information of the syslog.
        /// </summary>
        public string TextLog { get; set; }

        #endregion
    }
}
