/*
 * Wraps a SyslogVM for CSV export, giving each of four values a Description label; each property
 * reads through to the wrapped view model, so the exported text matches the grid's formatting.
 */
using System.ComponentModel;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels
{
    public class ExportedSyslogVM
    {
        SyslogVM _model { get; set; }
        public ExportedSyslogVM(SyslogVM vm)
        {
            _model = vm;
        }

        [Description("Date and time")]
        public string DateTime => _model.DateTime;
        [Description("Category")]
        public string Category => _model.Category;
        [Description("Severity level")]
        public string SeverityLevel => _model.SeverityLevel;
        [Description("Message")]
        public string Message => _model.Message;
    }
}
