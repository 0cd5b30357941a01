/*
 * Renders a generic HTML table. Its header columns come from the public properties of TItem,
 * filtered and labelled by SortingGridAttribute, and its body rows come from a row template the
 * caller supplies. Clicking a sortable header records the column and direction in two private
 * fields and reorders Items. On every render, the CurrentSortedDisplayedItems getter reapplies
 * that recorded sort to Items and then cuts out the current page. When selection is enabled, each
 * parameter update copies IsSelected from the previous item set onto new items that share a
 * FormattedId. The select-all checkbox only toggles IsAllSelected and hands the new value to the
 * parent through OnSelectAllRequested.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.SelectableItems;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class SortingGrid<TItem> : ComponentBase
    {
        [Parameter]
        public IEnumerable<TItem> Items { get; set; }
        [Parameter]
        public RenderFragment<TItem> SortingGridRowRender { get; set; }
        [Parameter]
        public string CssTableClass { get; set; }
        [Parameter]
        public bool IsPagingEnabled { get; set; }
        [Parameter]
        public int CurrentPage { get; set; }
        [Parameter]
        public int PageSize { get; set; }
        /// <summary>
        /// Optional custom sorter, called with the column name, a direction flag and the current
        /// items; when it is null, sorting falls back to reflection on property values. Across this
        /// class the flag is true when a descending order is wanted and false for ascending.
        /// </summary>
        [Parameter]
        public Func<string, bool, IEnumerable<TItem>, IEnumerable<TItem>> GetSortedItemsFunc { get; set; }
        [Parameter]
        public bool IsSelectionEnabled { get; set; }
        [Parameter]
        public bool IsSelectAllEnabled { get; set; }
        [Parameter]
        public bool DoesEndWithActions { get; set; }
        [Parameter]
        public string CssActionsClass { get; set; }
        [Parameter]
        public EventCallback<bool> OnSelectAllRequested { get; set; }
        [Inject]
        private IStringLocalizer<SortingGrid<TItem>> _localize { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Drives only the select-all checkbox; toggling it here does not change any item's
        /// IsSelected.
        /// </summary>
        public bool IsAllSelected { get; set; }

        /// <summary>
        /// Property name of the column last sorted, or null before any header click; RefreshSorting
        /// does nothing while it is null or empty.
        /// </summary>
        private string _currentSortingColumn;
        /// <summary>
        /// True when the recorded sort is ascending; it sets both the header icon and the direction
        /// that RefreshSorting reapplies.
        /// </summary>
        private bool _isAscendingSortingEnabled;

        /// <summary>
        /// Selection is carried over on parameter updates only when IsSelectionEnabled is set, so a
        /// parent that passes a fresh item list keeps the earlier check marks.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (IsSelectionEnabled)
            {
                RefreshSelection();
            }
        }
        /// <summary>
        /// This getter has a side effect: it reassigns Items through RefreshSorting before paging,
        /// so each render reapplies the recorded sort to whatever the parent last passed in.
        /// </summary>
        public IEnumerable<TItem> CurrentSortedDisplayedItems
        {
            get
            {
                RefreshSorting();
                if (IsPagingEnabled)
                {
                    // CurrentPage is zero-based: page 2 with PageSize 10 skips 20 items and takes
                    // the next 10, and a PageSize of 0 yields no rows.
                    return (Items ?? Enumerable.Empty<TItem>()).Skip(CurrentPage * PageSize).Take(PageSize);
                }
                else
                {
                    return Items ?? Enumerable.Empty<TItem>();
                }
            }
        }

        /// <summary>
        /// Item set seen by the previous RefreshSelection call; it is the source of selection state
        /// for the next one.
        /// </summary>
        private IEnumerable<TItem> _oldItems { get; set; }
        /// <summary>
        /// Returns fa-sort-up when this column is sorted ascending, fa-sort-down when it is sorted
        /// descending, and an empty string for any other or blank column.
        /// </summary>
        private string GetCurrentSortingIcon(string columnName)
        {
            if (!string.IsNullOrWhiteSpace(columnName))
            {
                if (_currentSortingColumn != columnName)
                {
                    return string.Empty;
                }
                if (_isAscendingSortingEnabled)
                {
                    return "fa-sort-up";
                }
                return "fa-sort-down";
            }
            else
            {
                return string.Empty;
            }
        }
        private async Task OnSelectAllClicked()
        {
            // Flips first so the parent receives the new state; for example, an unchecked box
            // sends true.
            IsAllSelected = !IsAllSelected;
            await OnSelectAllRequested.InvokeAsync(IsAllSelected);
        }
        /// <summary>
        /// A new column is sorted ascending and recorded. A repeat click on the same column sorts
        /// by the current flag and then flips it. Because the render getter reapplies the sort from
        /// the flags afterwards, the order shown follows the flipped flag: ascending on the first
        /// click, descending on the second, ascending on the third.
        /// </summary>
        public void OnColumnSortingRequested(string columnName, bool allowSorting)
        {
            // Both conditions are evaluated with the non-short-circuit &; a column without
            // AllowSort is ignored, so a property with no attribute never sorts.
            if (!string.IsNullOrWhiteSpace(columnName) & allowSorting)
            {
                if (columnName != _currentSortingColumn)
                {

                    if (GetSortedItemsFunc is not null)
                    {
                        Items = GetSortedItemsFunc(columnName, false, Items);
                    }
                    else
                    {
                        // Sorts by reflection on each item's runtime type; the property values
                        // must be comparable by the default comparer, otherwise the ordering
                        // throws when it is enumerated.
                        Items = Items.OrderBy(x => x.GetType().GetProperty(columnName).GetValue(x));
                    }
                    _isAscendingSortingEnabled = true;
                    _currentSortingColumn = columnName;
                }
                else
                {

                    // On a repeat click the custom sorter gets the direction before the flip, so
                    // true here asks for the descending order the flag is about to record.
                    if (GetSortedItemsFunc is not null)
                    {
                        Items = GetSortedItemsFunc(columnName, _isAscendingSortingEnabled, Items);
                    }
                    else if (_isAscendingSortingEnabled)
                    {
                        Items = Items.OrderBy(x => x.GetType().GetProperty(columnName).GetValue(x));
                    }
                    else
                    {
                        Items = Items.OrderByDescending(x => x.GetType().GetProperty(columnName).GetValue(x));
                    }
                    _isAscendingSortingEnabled = !_isAscendingSortingEnabled;
                }
                // Requests a render so the new order and icon appear.
                StateHasChanged();
            }
        }

        /// <summary>
        /// For each new item that implements IIsSelectable, copies IsSelected from the first old
        /// item with the same FormattedId; items without a match keep their own state. Null or
        /// empty Items leave _oldItems unchanged, so the next non-empty set is matched against the
        /// last non-empty one.
        /// </summary>
        public void RefreshSelection()
        {
            if (Items is not null && Items.Any())
            {
                if (_oldItems is not null && _oldItems.Any())
                {
                    foreach (TItem item in Items)
                    {
                        if (item is IIsSelectable newItem)
                        {
                            foreach (TItem oldItem in _oldItems)
                            {
                                if (oldItem is IIsSelectable oldItemFormatted)
                                {
                                    if (oldItemFormatted.FormattedId == newItem.FormattedId)
                                    {
                                        newItem.IsSelected = oldItemFormatted.IsSelected;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Stored only after matching, so the next call compares against this set.
                _oldItems = Items;
            }
        }
        /// <summary>
        /// Reapplies the recorded column and direction to Items; the custom sorter receives
        /// !_isAscendingSortingEnabled, which is true for descending.
        /// </summary>
        public void RefreshSorting()
        {
            if (Items is not null && Items.Any() && !string.IsNullOrEmpty(_currentSortingColumn))
            {
                if (GetSortedItemsFunc is not null)
                {
                    Items = GetSortedItemsFunc(_currentSortingColumn, !_isAscendingSortingEnabled, Items);
                }
                else if (_isAscendingSortingEnabled)
                {
                    if (_currentSortingColumn is not null)
                    {
                        Items = Items.OrderBy(x => x.GetType().GetProperty(_currentSortingColumn).GetValue(x));
                    }
                }
                else
                {
                    if (_currentSortingColumn is not null)
                    {
                        Items = Items.OrderByDescending(x => x.GetType().GetProperty(_currentSortingColumn).GetValue(x));
                    }
                }
            }
        }

        private PropertyInfo[] GetItemPropertyInfos()
        {
            return typeof(TItem).GetProperties();
        }
        /// <summary>
        /// Null when the property has no SortingGridAttribute; such a property still gets a header
        /// column.
        /// </summary>
        private SortingGridAttribute? GetItemSortingGridAttribute(PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttribute<SortingGridAttribute>();
        }

        /// <summary>
        /// Sequence numbers are fixed literals per source position, as the renderer's diff expects,
        /// even for elements emitted inside loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-responsive");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "table table-hover mb-0 " + CssTableClass);
            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(6, "tr");
            if (IsSelectAllEnabled)
            {
                builder.OpenElement(7, "th");
                builder.AddAttribute(8, "class", "linemode-coche");
                builder.AddAttribute(9, "style", "padding-bottom:4px;");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "id", "selectAllCheckbox");
                builder.AddAttribute(12, "style", "margin-top:10px");
                builder.AddAttribute(13, "type", "checkbox");
                builder.AddAttribute(14, "checked", IsAllSelected);
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAllClicked));
                // Keeps the checkbox click from bubbling to any enclosing click handler.
                builder.AddEventStopPropagationAttribute(16, "onclick", true);
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n                        ");
                builder.OpenElement(18, "label");
                builder.AddAttribute(19, "for", "selectAllCheckbox");
                builder.AddContent(20, _localize["Select All"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            // One header cell per public property of TItem, in the order reflection returns them.
            foreach (PropertyInfo propertyInfo in GetItemPropertyInfos())
            {
                SortingGridAttribute? sortingGridAttribute = GetItemSortingGridAttribute(propertyInfo);
                // A property without the attribute cannot be sorted, so its header click does
                // nothing.
                bool allowSort = sortingGridAttribute?.AllowSort ?? false;
                // A visible column with a visible header gets a clickable titled cell. A visible
                // column with a hidden header gets an empty cell so the column still takes a slot.
                // A column marked not visible gets no cell.
                if (sortingGridAttribute is null || (sortingGridAttribute.IsVisible && sortingGridAttribute.IsHeaderVisible))
                {
                    builder.OpenElement(21, "th");
                    // The lambda captures this iteration's propertyInfo, so each header sorts its
                    // own property.
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnColumnSortingRequested(propertyInfo.Name, allowSort)));
                    builder.AddAttribute(23, "class", sortingGridAttribute?.ClassThead + " " + (allowSort ? "pointer" : ""));
                    // Falls back to the literal text Name when there is no attribute or no
                    // ColumnName.
                    builder.AddContent(24, string.IsNullOrEmpty(sortingGridAttribute?.ColumnName) ? "Name" : sortingGridAttribute.ColumnName);
                    builder.AddMarkupContent(25, "\r\n                            ");
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "fa " + GetCurrentSortingIcon(propertyInfo.Name));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (sortingGridAttribute is not null && sortingGridAttribute.IsVisible && !sortingGridAttribute.IsHeaderVisible)
                {
                    builder.OpenElement(28, "th");
                    builder.AddAttribute(29, "class", sortingGridAttribute.ClassThead);
                    builder.CloseElement();
                }
            }
            // Adds an empty trailing header cell styled by CssActionsClass.
            if (DoesEndWithActions)
            {
                builder.OpenElement(30, "th");
                builder.AddAttribute(31, "class", CssActionsClass);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n        ");
            builder.OpenElement(33, "tbody");
            // Reading this property re-sorts Items during rendering and then pages it.
            foreach (TItem item in CurrentSortedDisplayedItems)
            {
                // SortingGridRowRender must be set whenever there are rows to show, since it is
                // invoked once for each displayed item.
                builder.AddContent(34, SortingGridRowRender(item));
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
