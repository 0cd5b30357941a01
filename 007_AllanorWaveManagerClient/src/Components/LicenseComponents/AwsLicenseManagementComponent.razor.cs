/*
 * Shows the activated licenses, newest activation first, with client-side paging state kept in
 * _currentPage, _pageSize and _totalSize. On initialization it asks for any open product detail to
 * close, then loads every license through the license service. Whenever an ActivatedLicenseUpdated
 * signal arrives, the whole list is fetched again and paging returns to the first page. The
 * activation button opens a modal but does not itself reload the list.
 */
using Microsoft.AspNetCore.Components;
using Allanor.WaveManager.Client.Services.HttpServices.LicenseServices;
using Allanor.WaveManager.Shared.SignalR;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Shared.DTO.Licenses;

namespace Allanor.WaveManager.Client.Components.LicenseComponents
{
    public partial class AwsLicenseManagementComponent : WMComponentBase, IListener<ActivatedLicenseUpdatedWebAssemblySignal>
    {
        [Inject]
        private LicenseService                              _licenseService           { get; set; } = default!;
        [Inject]
        private IStringLocalizer<AwsLicenseManagementComponent>  _localize                 { get; set; } = default!;
        [Inject]
        protected IModalService                             _modalService                           { get; set; } = default!;
        [Inject]
        private IJSRuntime                                  JSRuntime                               { get; set; } = default!;

        protected override void OnInitialized()
        {
            _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();
        }

       private List<ActivatedLicenseVM>? _licenseVMs;
        private int                         _pageSize           = 50;
        private int                         _currentPage;
        private int                         _totalSize;

        protected override async Task OnInitializedAsync()
        {
            await RefreshLicensesAsync();
        }

        private async Task RefreshLicensesAsync()
        {
            ActivatedLicenseDTO[] items = await _licenseService.GetAllItemsAsync();
            // Sorts by UTC activation time, descending, so the newest activation comes first, then
            // wraps each DTO in a view model.
            _licenseVMs = items.OrderByDescending(d => d.ActivationDateTime_Utc)
                                .Select(l => new ActivatedLicenseVM(l)).ToList();
            // Returns to the first page because the reloaded list may be shorter, and an old page
            // index could point past its end.
            _currentPage = 0;
            _totalSize = _licenseVMs.Count();
            StateHasChanged();
        }

        private async void OnActivatelLicenseClickedAsync()
        {
            ModalParameters parameters = new();
            // The modal's result is awaited but not used, so closing it does not refresh the list
            // here.
            await _modalService.Show<AwsLicenseActivationComponent>(_localize["Activate license"], parameters).Result;
        }

        private void OnPageChanged(PageNumberChangeEventArgs args)
        {
            _currentPage = args.CurrentPage;
            StateHasChanged();
        }

        private void OnPageSizeChanged(PageSizeChangeEventArgs args)
        {
            // Resets the page because the old index may not exist at the new size, for example
            // page 3 at size 50 when the new size is 100.
            _currentPage = 0;
            _pageSize = args.PageSize;
            StateHasChanged();
        }

        /// <summary>
        /// Every signal triggers a full reload, which also resets paging to page 0.
        /// </summary>
        public async void Handle(ActivatedLicenseUpdatedWebAssemblySignal obj)
        {
            await RefreshLicensesAsync();
        }
    }
}
