/*
 * Wraps a WmlogVM for the grid's CSV export, where ExportTools.GetCsvStream receives it;
 * properties read through to the view model, and each carries a Description label.
 */
using System.ComponentModel;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels
{
    public class ExportedWmlogVM
    {
        WmlogVM _model { get; set; }
        public ExportedWmlogVM(WmlogVM vm)
        {
            _model = vm;
        }

        [Description("Date and time")]
        public string CreationDateTime => _model.CreationDateTime;
        [Description("Type")]
        public string Type => _model.Type;

        [Description("Description")]
        public string Description => _model.Description;
    }
}
