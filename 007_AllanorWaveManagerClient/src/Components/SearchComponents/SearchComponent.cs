/*
 * Abstract Blazor component that builds a list of filter tags from a filter kind picked in a
 * dropdown and a value typed or chosen for it. Derived classes fill _filterTags, set the starting
 * _currentFilterTag and supply the namespace used to rebuild tags from storage. A tag is committed
 * by Enter in the text box or by the search button. Either path copies the pending value into the
 * current tag, merges it into the selected list by TagId, rewrites local storage, re-renders and
 * raises OnFilterChanged. A DisplayFilterUpdated signal rebuilds the selected list from storage
 * without writing it back.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs;
using Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SearchComponents
{
    public abstract class SearchComponent : WMComponentBase, IListener<DisplayFilterUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Tags offered in the dropdown; derived classes fill it, and this class only reads it.
        /// </summary>
        protected List<FilterTag> _filterTags = new List<FilterTag>();
        /// <summary>
        /// Pending value for _currentFilterTag, bound two-way to the text input or enum combo and
        /// copied into the tag only on commit.
        /// </summary>
        protected string _currentFilterValue = string.Empty;

        /// <summary>
        /// Gets or sets the JS Runtime.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Invoked after each change of the selected list, with the whole list rather than only the
        /// tag that changed.
        /// </summary>
        [Parameter]
        public EventCallback<FilterChangedEventArgs> OnFilterChanged { get; set; }

        [Inject]
        private LocalStoreService _localStoreService { get; set; }

        /// <summary>
        /// Applied filters, kept to one entry per TagId by AddFilterTag; this list is written to
        /// storage and rendered as removable buttons.
        /// </summary>
        private List<FilterTag> _selectedFilterTags = new List<FilterTag>();
        /// <summary>
        /// Tag shown on the dropdown button and given the value on commit; BuildRenderTree reads
        /// its members unchecked, so it must be set before the first render. It is one of the
        /// _filterTags instances, so committing it puts that same instance into the selected list.
        /// </summary>
        protected FilterTag _currentFilterTag;

        /// <summary>
        /// Namespace prefix that is joined to a stored key to form the type name "{path}.{key},
        /// {assembly}" when tags are rebuilt from storage.
        /// </summary>
        protected abstract string GetFilterTagPath();

        /// <summary>
        /// Clears the pending value so text entered for the previous kind is not applied to the new
        /// one; the re-render switches between text input and combo by HasEnumFixedValue.
        /// </summary>
        private void OnFilterTagSelected(FilterTag tag)
        {
            this._currentFilterTag = tag;
            this._currentFilterValue = string.Empty;
            StateHasChanged();
        }

        /// <summary>
        /// Only the Enter key commits, and this path has no empty-value check, unlike
        /// AddCurrentFilterTag.
        /// </summary>
        private async Task OnAddTagRequested(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                // The value is written first because AddFilterTag copies Value from this tag into
                // any existing entry with the same TagId.
                _currentFilterTag.Value = this._currentFilterValue;
                await AddFilterTag(_currentFilterTag);
                // true makes the handler replace the stored filters with the updated list.
                HandleDisplayFilterUpdates(true);
            }
        }

        /// <summary>
        /// false is passed when the list was just read from storage, so it is not written straight
        /// back.
        /// </summary>
        private async Task HandleDisplayFilterUpdates(bool mustStoreFilters = false)
        {
            if (mustStoreFilters)
            {
                // Storage is cleared and then refilled from the list, so after the loop it holds
                // exactly the selected tags' TagId and Value pairs.
                await _localStoreService.RemoveDisplayFiltersAsync();
                foreach (FilterTag tag in this._selectedFilterTags)
                {
                    await _localStoreService.AddDisplayFilterAsync(tag.TagId, tag.Value);
                }
            }

            StateHasChanged();
            // Subscribers receive the live list instance, not a copy.
            OnFilterChanged.InvokeAsync(new FilterChangedEventArgs(_selectedFilterTags));
        }

        /// <summary>
        /// On init,  load the selected filters from the last session if any.
        /// </summary>
        protected async Task LoadStoredDisplayFilters()
        {
            // Get the stored filters 
            Dictionary<string, string> storedFilters = await _localStoreService.GetDisplayFiltersAsync();
            // The selected list is rebuilt from storage, so filters removed there are dropped here.
            this._selectedFilterTags.Clear();
            // With null or empty storage the list stays empty, and the update below still runs so
            // the view refreshes with no filters.
            if (storedFilters != null && storedFilters.Any())
            {
                foreach (KeyValuePair<string, string> filter in storedFilters)
                {
                    // Reflection to instantiate the object
                    FilterTag tag = null;
                    // Entries with an empty key or value are skipped.
                    if (!string.IsNullOrEmpty(filter.Key) && !string.IsNullOrEmpty(filter.Value))
                    {
                        try
                        {
                            // The key is the tag's class name, and the stored value is the single
                            // constructor argument. If the type is not found, Type.GetType returns
                            // null and CreateInstance throws. That, or a missing constructor, is
                            // caught and only drops this entry.
                            tag = Activator.CreateInstance(Type.GetType($"{GetFilterTagPath()}.{filter.Key}, {Assembly.GetExecutingAssembly().GetName().Name}"), filter.Value) as FilterTag;
                        }
                        catch (Exception)
                        {
                            // Does nothing
                            tag = null;
                        }
                    }

                    // Add filters to the list
                    if (tag != null)
                    {
                        // Restored tags go through the same TagId merge as tags the user adds.
                        await AddFilterTag(tag);
                    }
                }
            }

            // Refresh the product list with the applied filters (it none, we have to refresh the view)
            await this.HandleDisplayFilterUpdates(false);
        }

        private async Task AddFilterTag(FilterTag filterTag)
        {
            // SingleOrDefault would throw on two matches, but this method is the only place
            // entries are added and it never adds a second one with the same TagId. Example: the
            // list holds a role tag with value A, and a role tag with value B is added; the
            // existing entry's Value becomes B and the count is unchanged.
            FilterTag alreadyExist = this._selectedFilterTags.SingleOrDefault(tg => tg.TagId == filterTag.TagId);
            if(alreadyExist != null)
            {
                alreadyExist.Value = filterTag.Value;
            }
            else
            {
                // For free-text kinds the input is cleared after a new tag is added, while enum
                // kinds keep the combo's selection. Updating an existing entry clears neither.
                if (!filterTag.HasEnumFixedValue)
                {
                    this._currentFilterValue = string.Empty;
                }
                this._selectedFilterTags.Add(filterTag);
            }
        }


        /// <summary>
        /// Search-button commit; a click with an empty pending value does nothing.
        /// </summary>
        private async Task AddCurrentFilterTag()
        {
            if(!string.IsNullOrEmpty(this._currentFilterValue))
            {
                _currentFilterTag.Value = this._currentFilterValue;
                await AddFilterTag(_currentFilterTag);
                HandleDisplayFilterUpdates(true);
            }
        }

        private async Task DeleteFilterTag(FilterTag filterTag)
        {
            // Removal is by reference, which matches because the delete buttons are built from the
            // instances in _selectedFilterTags.
            this._selectedFilterTags.Remove(filterTag);
            HandleDisplayFilterUpdates(true);
        }

        /// <summary>
        /// Reloads from storage, which clears and rebuilds the list and raises OnFilterChanged
        /// without storing again.
        /// </summary>
        public async void Handle(DisplayFilterUpdatedWebAssemblySignal signal)
        {
            await LoadStoredDisplayFilters();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor's diffing expects, and loop
        /// iterations reuse the same numbers. New elements need their own new numbers rather than
        /// shifted existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Filter selector, value input and search button
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-group d-inline-block");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "input-group-prepend");

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "btn btn-sm border-0 fw-bold  dropdown-toggle");
            builder.AddAttribute(9, "data-bs-toggle", "dropdown");
            builder.AddAttribute(10, "aria-expanded", "false");
            builder.AddMarkupContent(11, "<i class=\"fa fa-filter\"></i>\r\n                ");
            // The dropdown button is labelled with the current kind's property description.
            builder.AddContent(12, _currentFilterTag.PropretyDescription);
            builder.CloseElement();

            builder.AddMarkupContent(13, "\r\n            ");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "dropdown-menu");
            builder.AddAttribute(16, "x-placement", "bottom-start");
            builder.AddAttribute(17, "style", "height: auto; max-height: 60vh; overflow-x: hidden");
            foreach (FilterTag tag in _filterTags)
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "type", "button");
                // Each foreach iteration has its own tag variable, so each button selects its own
                // tag.
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFilterTagSelected(tag)));
                builder.AddAttribute(21, "class", "dropdown-item");
                builder.AddAttribute(22, "href", "#");
                builder.AddContent(23, tag.PropretyDescription);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Enum-valued kinds get a combo for the enum matching the tag's type; an enum-valued
            // tag of any other type renders no value control.
            if (_currentFilterTag.HasEnumFixedValue)
            {
                if (_currentFilterTag is ProductStateFilterTag)
                {
                    builder.OpenComponent<ComboEnumTagComponent<EProductState>>(24);
                    builder.AddComponentParameter(25, "ExpelledValues", new int[] { 0 });
                    builder.AddComponentParameter(26, "class", "form-control");
                    builder.AddComponentParameter(27, "style", "width:204px");
                    builder.AddComponentParameter(28, "TagValue", _currentFilterValue);
                    // Writing back into _currentFilterValue lets the search button read the chosen
                    // value.
                    builder.AddComponentParameter(29, "TagValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _currentFilterValue = value));
                    builder.CloseComponent();
                }
                else if (_currentFilterTag is ProductConfigurationStateFilterTag)
                {
                    builder.OpenComponent<ComboEnumTagComponent<EProductConfigurationState>>(30);
                    builder.AddComponentParameter(31, "ExpelledValues", new int[] { 0 });
                    builder.AddComponentParameter(32, "class", "form-control");
                    builder.AddComponentParameter(33, "style", "width:204px");
                    builder.AddComponentParameter(34, "TagValue", _currentFilterValue);
                    builder.AddComponentParameter(35, "TagValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _currentFilterValue = value));
                    builder.CloseComponent();
                }
                else if (_currentFilterTag is ProductLicenseLevelFilterTag)
                {
                    // Expelled values here come from GetUnSupportedLicenseLevels, cast to int,
                    // rather than the fixed array used by the other combos.
                    int[] unsupportedLevels = _deploymentManager.GetUnSupportedLicenseLevels().Select(ll => (int)ll).ToArray();
                    builder.OpenComponent<ComboEnumTagComponent<ELicenseLevel>>(36);
                    builder.AddComponentParameter(37, "ExpelledValues", unsupportedLevels);
                    builder.AddComponentParameter(38, "class", "form-control");
                    builder.AddComponentParameter(39, "style", "width:204px");
                    builder.AddComponentParameter(40, "TagValue", _currentFilterValue);
                    builder.AddComponentParameter(41, "TagValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _currentFilterValue = value));
                    builder.CloseComponent();
                }
                else if (_currentFilterTag is ProductRoleFilterTag)
                {
                    builder.OpenComponent<ComboEnumTagComponent<EWirelessRole>>(42);
                    builder.AddComponentParameter(43, "ExpelledValues", new int[] { 0 });
                    builder.AddComponentParameter(44, "class", "form-control");
                    builder.AddComponentParameter(45, "style", "width:204px");
                    builder.AddComponentParameter(46, "TagValue", _currentFilterValue);
                    builder.AddComponentParameter(47, "TagValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _currentFilterValue = value));
                    builder.CloseComponent();
                }
                else if (_currentFilterTag is AssociatedClientStateFilterTag)
                {
                    // No ExpelledValues parameter is passed to this combo, unlike the others.
                    builder.OpenComponent<ComboEnumTagComponent<ESnrState>>(48);
                    builder.AddComponentParameter(49, "class", "form-control");
                    builder.AddComponentParameter(50, "style", "width:204px");
                    builder.AddComponentParameter(51, "TagValue", _currentFilterValue);
                    builder.AddComponentParameter(52, "TagValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _currentFilterValue = value));
                    builder.CloseComponent();
                }
            }
            else
            {
                // Free-text kinds use a plain input, where Enter commits through
                // OnAddTagRequested.
                builder.OpenElement(53, "input");
                builder.AddAttribute(54, "class", "form-control");
                builder.AddAttribute(55, "type", "text");
                builder.AddAttribute(56, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnAddTagRequested));
                builder.AddAttribute(57, "value", BindConverter.FormatValue(_currentFilterValue));
                // The binder updates the field on every keystroke, so the value is current when
                // Enter or the search button is pressed.
                builder.AddAttribute(58, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _currentFilterValue = value, _currentFilterValue));
                // Lets the renderer keep the DOM value in step with the field, so clearing
                // _currentFilterValue empties the box.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }

            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "input-group-append");
            builder.OpenElement(61, "button");
            // The search button commits through AddCurrentFilterTag.
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCurrentFilterTag));
            builder.AddAttribute(63, "type", "button");
            builder.AddAttribute(64, "class", "btn btn-sm border-0");
            builder.AddMarkupContent(65, "<i class=\"fa fa-search\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(66, "\r\n\r\n");

            // Selected filter tags
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "btn-group d-inline-block");
            builder.OpenElement(69, "ul");
            builder.AddAttribute(70, "style", " list-style: none;  ");
            builder.AddAttribute(71, "class", "m-0 p-0");
            // Each selected tag renders as "property : description", and clicking it deletes the
            // tag and stores the shortened list.
            foreach (FilterTag tag in _selectedFilterTags)
            {
                builder.OpenElement(72, "li");
                builder.AddAttribute(73, "style", "display: inline; ");
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "class", "btn btn-xs border-0");
                builder.AddAttribute(76, "style", "margin: 0 10px;");
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteFilterTag(tag)));
                builder.AddContent(78, tag.PropretyDescription);
                builder.AddContent(79, " : ");
                builder.AddContent(80, tag?.GetDescription());
                builder.AddMarkupContent(81, "\r\n                    <i class=\"fas fa-times\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
