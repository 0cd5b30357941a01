/*
 * Wraps a ReferenceConfigurationDTO as a row for a grid. Every property except IsSelected reads
 * straight from the wrapped DTO on each access. Each property carries a SortingGrid attribute that
 * gives its column label and options such as visibility, sorting or header CSS classes. IsSelected
 * is the only state stored on the wrapper itself and serves IIsSelectable.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.Enums;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class ReferenceConfigurationVM : IIsSelectable
    {
        /// <summary>
        /// Set once by the constructor and never replaced, so values shown change only if the DTO
        /// itself changes.
        /// </summary>
        ReferenceConfigurationDTO _model;

        public ReferenceConfigurationVM(ReferenceConfigurationDTO d)
        {
            _model = d;
        }

        [SortingGrid("Id", IsVisible = false)]
        public int Id
        {
            get { return _model.Id; }
        }

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        [SortingGrid("Name")]
        public string Name
        {
            get { return _model.Name; }
        }

        [SortingGrid("Product Id")]
        public string ProductId
        {
            get { return _model.ProductId; }
        }

        [SortingGrid("Product Model")]
        public string ProductModel
        {
            get { return _model.ProductModel; }
        }

        [SortingGrid("Type", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public EReferenceConfigurationType Type
        {
            get { return _model.Type; }
        }

        [SortingGrid("Download Date", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public DateTime? CreationDateTime_Utc
        {
            // Converted to the local time zone on every read; a value whose Kind is Unspecified is
            // treated as UTC, and null stays null.
            get { return _model.CreationDateTime_Utc?.ToLocalTime(); }
        }

        [SortingGrid("Description", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string? Description
        {
            get { return _model.Description; }
        }

        [SortingGrid("Version", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public string? Version
        {
            get { return _model.Version; }
        }

        [SortingGrid("Compatible Product Models", ClassThead = "d-none d-xl-table-cell align-self-center")]
        public List<string>? CompatibleProductModels
        {
            // Returns the DTO's own list reference, so changes made through it reach the DTO.
            get { return _model.CompatibleProductModels; }
        }

        /// <summary>
        /// Exposes the whole DTO under the Actions column, with sorting turned off.
        /// </summary>
        [SortingGrid("Actions", AllowSort = false)]
        public ReferenceConfigurationDTO Model
        {
            get { return _model; }
        }

        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId
        {
            // Id as text, for example 42 becomes "42".
            get { return _model.Id.ToString(); }
        }
    }
}
