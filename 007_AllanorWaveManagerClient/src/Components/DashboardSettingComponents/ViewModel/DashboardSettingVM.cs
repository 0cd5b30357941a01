/*
 * Wraps a DashboardSettingDTO for grid display and editing. Every property except IsSelected reads
 * from or writes straight into the wrapped DTO, so an edit made through the view model changes the
 * DTO itself. IsSelected is the only value held by the view model. The implicit conversion returns
 * that same DTO, which lets callers send the edited object directly.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel
{
    public class DashboardSettingVM : IIsSelectable
    {
        #region attributes

        private DashboardSettingDTO _model;

        #endregion attributes

        #region indexers & casters

        /// <summary>
        /// A null view model converts to a null DTO instead of throwing.
        /// </summary>
        public static implicit operator DashboardSettingDTO(DashboardSettingVM vm)
        {
            return vm?._model;
        }

        #endregion indexers & casters

        #region constructors

        /// <summary>
        /// The DTO is kept as given. If it is null, any later read of a property other than
        /// IsSelected throws NullReferenceException.
        /// </summary>
        public DashboardSettingVM(DashboardSettingDTO dTO)
        {
            _model = dTO;
        }

        #endregion constructors

        #region properties

        [SortingGrid("", IsVisible = false)]
        public int Id => _model.Id;

        [SortingGrid("N°", IsVisible = false)]
        public int OrderNumber => _model.OrderNumber;

        [SortingGrid("Type")]
        public EDashboardSettingType Type
        {
            get => _model.Type;
            set => _model.Type = value;
        }

        [SortingGrid("ChartType")]
        public EDashboardChartType ChartType
        {
            get => _model.ChartType;
            set => _model.ChartType = value;
        }

        [SortingGrid("Title")]
        public string Title
        {
            get => _model.Title;
            set => _model.Title = value;
        }

        [SortingGrid("Displayed")]
        public bool IsDisplayed
        {
            get => _model.IsDisplayed;
            set => _model.IsDisplayed = value;
        }

        [SortingGrid("Actions")]
        public DashboardSettingDTO Model => _model;

        [SortingGrid("IsSelected", IsVisible = false)]
        public bool IsSelected { get; set; }

        /// <summary>
        /// The Id rendered as text, for example 12 becomes "12".
        /// </summary>
        [SortingGrid("FormattedId", IsVisible = false)]
        public string FormattedId => _model.Id.ToString();

        #endregion properties
    }
}
