/*
 * Lists notifications for editors, limited to products that are licensed for notification handling
 * in the current group. Users can search, page, mark notifications as read and delete them.
 * RefreshNotifications is the single loader: it fetches the licensed product ids, then the
 * matching notifications, sorts them newest first and resets paging. The read and delete actions
 * only call the notification service and do not reload anything themselves. The list is rebuilt
 * when one of the three listened signals is handled. Search reloads the full list and then filters
 * it in memory, and the page keeps its own paging state, which each reload or search puts back on
 * the first page.
 */
using Allanor.WaveManager.Client.Components.NotificationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.NotificationServices;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Pages
{
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public partial class NotificationManagementPage : WMComponentBase,
        IListener<NotificationUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {
        /// <summary>
        /// Route template of this page, used by the Route attribute above.
        /// </summary>
        public const string PAGE_URL = "Notification";

        #region Fields

        /// <summary>
        /// JSInterop runtime
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// API endpoint for notifications WM endpoint.
        /// </summary>
        [Inject] private NotificationService _notificationService { get; set; }

        /// <summary>
        /// API endpoint for products WM endpoint.
        /// </summary>
        [Inject] private ProductService _productService { get; set; }

        /// <summary>
        /// Toast service
        /// </summary>
        [Inject] private IToastService _toastService { get; set; }

        /// <summary>
        /// Modal service
        /// </summary>
        [Inject] private IModalService _modalService { get; set; }

        /// <summary>
        /// Navigation manager
        /// </summary>
        [Inject] private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// String localizer for translations.
        /// </summary>
        [Inject] private IStringLocalizer<UpdateManagementPage> _localize { get; set; }

        /// <summary>
        /// List of notification view models displayed.
        /// </summary>
        private List<NotificationVM> _notificationVMs;

        /// <summary>
        /// Reference to sorting grid
        /// </summary>
        private SortingGrid<NotificationVM> _sortingGrid;

        /// <summary>
        /// Fields that is researched.
        /// </summary>
        private string _researchFieldString;

        /// <summary>
        /// Text input for research.
        /// </summary>
        private string _researchFieldInput;

        /// <summary>
        /// Type of the research.
        /// </summary>
        private ENotificationResearchField _researchFieldType;

        /// <summary>
        /// Current page
        /// </summary>
        private int _currentPage;

        /// <summary>
        /// Rows per page, starting at 50 and replaced by OnPageSizeChanged; _totalSize holds the
        /// number of rows after the last load or search, for the pager.
        /// </summary>
        int _pageSize = 50;
        private int _totalSize;

        #endregion

        protected override void OnInitialized()
        {
            // Asks any open product detail to close as the page is initialized, before the base
            // initialization runs.
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();
        }

        protected override async Task OnInitializedAsync()
        {
            // Search defaults to the product id field, and the display string is taken from the
            // same value so the selector label matches the type before the first load.
            _researchFieldType = ENotificationResearchField.ProductId;
            _researchFieldString = ENotificationResearchField.ProductId.GetDescription();
            await RefreshNotifications();
        }

        /// <summary>
        /// Refresh list of notifications in this page.
        /// </summary>
        /// <returns></returns>
        private async Task RefreshNotifications()
        {
            // Only products of the current group licensed for HANDLE_PRODUCT_NOTIFICATIONS count;
            // if there are none, the Contains test below fails for every notification and the list
            // comes back empty.
            var currentGroupedLicensedProducts = await _productService.
                GetCurrentGroupedLicensedProductsAsync(Shared.Enums.ELicensedFeature.HANDLE_PRODUCT_NOTIFICATIONS);
            var currentGroupedLicensedProductIds = currentGroupedLicensedProducts.Select(p => p.Id);
            var notifications = await _notificationService.GetFilteredItemsAsync(n => currentGroupedLicensedProductIds.Contains(n.ProductId));
            // Sorted by trigger time descending, so a notification triggered at 10:05 appears
            // above one triggered at 09:40; each one is wrapped in a view model that carries the
            // selection flag.
            _notificationVMs = notifications.OrderByDescending(n => n.TriggerDateTime_Utc).Select(n => new NotificationVM(n)).ToList();
            // The list was replaced, so an old page index could point past its end; paging
            // restarts at the first page.
            _currentPage = 0;
            _totalSize = _notificationVMs.Count();
            StateHasChanged();
        }

        /// <summary>
        /// Handler for selection of all notifications.
        /// </summary>
        private void onSelectAllClicked()
        {
            // Copies the grid's select-all state onto every row in the current list, including
            // rows on other pages.
            _notificationVMs.ForEach(upd => upd.IsSelected = _sortingGrid.IsAllSelected);
            StateHasChanged();
        }

        /// <summary>
        /// Handler for clicking on Mark as read selected notifications.
        /// </summary>
        /// <returns></returns>
        private async Task OnMarkAsReadSelectedNotificationsClicked()
        {
            // Selection is read from the view model flags, so rows checked on any page are
            // included.
            var selectedNotificationVMs = _notificationVMs.Where(s => s.IsSelected).ToList();
            if (!selectedNotificationVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one notification"]);
                return;
            }
            // If even one selected notification is already closed, a warning is shown and nothing
            // is sent; the result is awaited only so the method ends once the modal is closed.
            if (selectedNotificationVMs.Any(action => action.IsClosed))
            {
                ModalParameters modalParameters = new ModalParameters();
                modalParameters.Add("Text", _localize["Cannot mark already read notifications as read. Please uncheck already read notifications and retry."].Value);
                var modal = _modalService.Show<TextWarningComponent>(title: _localize["Mark selected notifications as read"], modalParameters);
                var result = await modal.Result;
            }
            else
            {
                // Ids are sent as strings; the displayed list is not changed here.
                await _notificationService.MarkAsReadMultipleNotificationsAPI(selectedNotificationVMs.Select(s => s.Id.ToString()).ToArray());
            }
        }

        /// <summary>
        /// Handler for clicking on MarkAsRead all notifications.
        /// </summary>
        /// <returns></returns>
        private async Task OnMarkAsReadAllNotificationsClicked()
        {
            ModalParameters modalParameters = new ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to mark all unread notifications as read ?"].Value);
            var modal = _modalService.Show<ConfirmationComponent>(title: _localize["Mark all notifications as read"], modalParameters);
            var result = await modal.Result;
            // The call goes ahead only when the modal was not cancelled and returned "OKResult";
            // any other outcome does nothing.
            if (result is not null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await _notificationService.MarkAsReadAllNotificationsAPI();
                }
            }
        }

        /// <summary>
        /// Handler for clicking on Remove selected notifications.
        /// </summary>
        /// <returns></returns>
        private async Task OnRemoveSelectedNotificationsClicked()
        {
            var selectedNotificationVMs = _notificationVMs.Where(s => s.IsSelected).ToList();
            if (!selectedNotificationVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one notification"]);
                return;
            }
            ModalParameters modalParameters = new ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to delete these notifications ?"].Value);
            var modal = _modalService.Show<ConfirmationComponent>(title: _localize["Delete selected notifications"], modalParameters);
            var result = await modal.Result;
            if (result is not null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    // Deletes only the selected rows; like the other actions, it leaves the local
                    // list as it is.
                    await _notificationService.DeleteMultipleItemsAPI(selectedNotificationVMs.Select(s => s.Id.ToString()).ToArray());
                }
            }
        }

        /// <summary>
        /// Handler for clicking on RemoveAll notifications.
        /// </summary>
        /// <returns></returns>
        private async Task OnRemoveAllNotificationsClicked()
        {
            ModalParameters modalParameters = new ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to delete all notifications ?"].Value);
            var modal = _modalService.Show<ConfirmationComponent>(title: _localize["Delete all notifications"], modalParameters);
            var result = await modal.Result;
            if (result is not null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    // Asks the service to delete all items after explicit confirmation.
                    await _notificationService.DeleteAllItemsAPI();
                }
            }
        }

        /// <summary>
        /// Changing the field only updates the selector; the filter is applied on the next search
        /// click.
        /// </summary>
        private void SetResearchField(ENotificationResearchField field)
        {
            _researchFieldType = field;
            _researchFieldString = field.GetDescription();
            StateHasChanged();
        }

        private async void OnSearchNotificationClicked()
        {
            // Reloads first, so each search starts from every licensed notification rather than
            // narrowing the previous search result.
            await RefreshNotifications();
            switch (_researchFieldType)
            {
                case ENotificationResearchField.ProductId:
                    _notificationVMs = _notificationVMs.Where(a =>
                    {
                        // An empty input keeps every row. Otherwise the match is a
                        // case-insensitive substring, so "ab1" matches "XAB12", and rows with no
                        // product id are dropped.
                        return string.IsNullOrEmpty(_researchFieldInput) ||
                            (!string.IsNullOrEmpty(a.ProductId) && a.ProductId.ToUpper().Contains(_researchFieldInput.ToUpper()));
                    }).ToList();
                    break;
                case ENotificationResearchField.AlarmType:
                    _notificationVMs = _notificationVMs.Where(a =>
                    {
                        // Same rule for the alarm type: empty input keeps everything, and rows
                        // without an alarm type never match a non-empty input.
                        return string.IsNullOrEmpty(_researchFieldInput) ||
                            (!string.IsNullOrEmpty(a.AlarmType) && a.AlarmType.ToUpper().Contains(_researchFieldInput.ToUpper()));
                    }).ToList();
                    break;
                case ENotificationResearchField.TriggerDateTime:
                    _notificationVMs = _notificationVMs.Where(a =>
                    {
                        // The date is compared through its string form, so the input has to follow
                        // whatever text ToString produces for it.
                        return string.IsNullOrEmpty(_researchFieldInput) ||
                            (!string.IsNullOrEmpty(a.TriggerDateTime.ToString()) && a.TriggerDateTime.ToString().ToUpper().Contains(_researchFieldInput.ToUpper()));
                    }).ToList();
                    break;
            }
            // The filtered list may be shorter than the current page position, so paging goes back
            // to the start and the total is recounted.
            _currentPage = 0;
            _totalSize = _notificationVMs.Count();
            StateHasChanged();
        }

        #region HANDLERS

        private void OnPageChanged(PageNumberChangeEventArgs args)
        {
            // Only the page index changes; the list itself is untouched.
            _currentPage = args.CurrentPage;
            StateHasChanged();
        }

        private void OnPageSizeChanged(PageSizeChangeEventArgs args)
        {
            // Resets to the first page because the old index may not exist under the new size:
            // with 120 rows, page index 2 at size 50 has no match at size 100, where only indexes
            // 0 and 1 exist.
            _currentPage = 0;
            _pageSize = args.PageSize;
            StateHasChanged();
        }

        #endregion

        #region SIGNALS

        public async void Handle(NotificationUpdatedWebAssemblySignal obj)
        {
            // Every signal reloads through RefreshNotifications, which replaces the list
            // unfiltered, so an active search result is replaced by the full list.
            await RefreshNotifications();
        }

        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshNotifications();
        }

        public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
        {
            await RefreshNotifications();
        }

        #endregion
    }
}
