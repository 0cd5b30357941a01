/*
 * Read-only grid row wrapper around a FirmwareDTO. Each column property reads straight from the
 * model, and the SortingGrid attributes give the column header text, visibility, sorting and CSS
 * classes.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;
using System.Security;

namespace Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels
{
    public class FirmwareVM
    {
        private FirmwareDTO _model {  get; set; }

        public FirmwareVM(FirmwareDTO d)
        {
            _model = d;
        }

        /// <summary>
        /// The only settable state in the row, kept on the wrapper rather than on the DTO.
        /// </summary>
        [SortingGrid(nameof(IsSelected), IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid(nameof(Id), IsVisible = false)]
        public int Id {  get { return _model.Id; } }

        [SortingGrid(nameof(Name))]
        public string Name { get { return _model.Name; } }

        [SortingGrid(nameof(Description), ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string Description { get { return _model.Description; } }
        
        [SortingGrid("Firmware Id")]
        public string FirmwareId { get { return _model.FirmwareId; } }


        [SortingGrid(nameof(Version))]
        public string Version { get { return _model.Version; } }

        /// <summary>
        /// Converted to local time on every read, while the DTO keeps the UTC value.
        /// </summary>
        [SortingGrid("Creation Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime CreationDateTime_Utc { get { return _model.CreationDateTime_Utc.ToLocalTime(); } }

        /// <summary>
        /// Exposes the whole DTO for the Actions column, which is marked as not sortable.
        /// </summary>
        [SortingGrid("Actions", AllowSort = false)]
        public FirmwareDTO Model
        {
            get { return _model; }
        }

        [SortingGrid(nameof(FormattedId), IsVisible = false)]
        public string FormattedId { get { return _model.Id.ToString(); } }
    }
}
