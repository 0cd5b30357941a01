/*
 * Shared base for dashboard views. It loads an ordered list of dashboard settings through the
 * subclass's RefreshDashboardSettings and renders one chart fragment per displayed setting via
 * GetDasboardComponent. It also lets the user reorder charts by drag and drop. The selection and
 * drop handlers share the selected, dropped and sorted fields, and a drop only acts after a
 * selection on a different item. A DashboardSettingUpdated signal triggers a fresh load and
 * re-render.
 */
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.DashboardViewComponents
{
    public abstract class BaseViewDashboardComponent : WMComponentBase,
        IListener<DashboardSettingUpdatedWebAssemblySignal>
    {
        [Inject] protected IStringLocalizer<BaseViewDashboardComponent> _localize { get; set; } = default!;
        [Inject] protected DashboardSettingService _dashboardSettingService { get; set; } = default!;

        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Null until the first refresh finishes, and the render shows a spinner meanwhile. The
        /// subclasses sort it by OrderNumber, so list position and OrderNumber agree, and the drop
        /// logic relies on that.
        /// </summary>
        protected List<DashboardSettingDTO> _sortedDashboardSettingDTOs { get; set; } = default!;

        protected DashboardSettingDTO _selectedDashboardSettingDTO { get; set; } = default!;

        protected DashboardSettingDTO _droppedDashboardSettingDTO { get; set; } = default!;

        protected override async Task OnInitializedAsync()
        {
            // Passes false because the framework renders once OnInitializedAsync completes, so no
            // explicit StateHasChanged is needed here.
            await RefreshDashboardSettings(false);
        }

        protected async Task OnDashboardChartSelected(DashboardSettingDTO dashboardSettingDTO)
        {
            _selectedDashboardSettingDTO = dashboardSettingDTO;
            // Clearing the drop target means the next drop is compared only with this fresh
            // selection.
            _droppedDashboardSettingDTO = null;
        }

        protected async Task OnDashboardChartDropped(DashboardSettingDTO dashboardSettingDTO)
        {
            int itemIndex = 0;
            _droppedDashboardSettingDTO = dashboardSettingDTO;
            if (_selectedDashboardSettingDTO != null && _droppedDashboardSettingDTO != null
                && _selectedDashboardSettingDTO.Id != _droppedDashboardSettingDTO.Id)
            {
                // Removes the dragged item, then inserts it before the target when moving up and
                // after it when moving down. Example: with [A1,B2,C3,D4], dragging A onto C gives
                // 1 < 3; removing A leaves [B,C,D], C is at index 1, and inserting at 2 gives
                // [B,C,A,D]. Dragging D onto B gives 4 >= 2; removing D leaves [A,B,C], B is at
                // index 1, and inserting there gives [A,D,B,C].
                _sortedDashboardSettingDTOs.RemoveAll(x => x.Id == _selectedDashboardSettingDTO.Id);
                int newIndex = _sortedDashboardSettingDTOs.FindIndex(x => x.Id == _droppedDashboardSettingDTO.Id);
                if (_selectedDashboardSettingDTO.OrderNumber >= _droppedDashboardSettingDTO.OrderNumber)
                {
                    _sortedDashboardSettingDTOs.Insert(newIndex, _selectedDashboardSettingDTO);
                }
                else
                {
                    _sortedDashboardSettingDTOs.Insert(newIndex + 1, _selectedDashboardSettingDTO);
                }

                // Renumbers every item from 1 and saves each one with its own awaited API call,
                // one after another, so the order numbers stay contiguous even when only two items
                // moved.
                foreach (var dashboardSetting in _sortedDashboardSettingDTOs)
                {
                    itemIndex = itemIndex + 1;
                    dashboardSetting.OrderNumber = itemIndex;
                    await _dashboardSettingService.UpdateItemAPI(dashboardSetting);
                }
            }
        }

        protected abstract Task RefreshDashboardSettings(bool mustUpdateRender = true);
        protected abstract RenderFragment GetDasboardComponent(DashboardSettingDTO dashboardSettingDTO);

        /// <summary>
        /// async void because the listener interface returns void. It reloads with the default
        /// true, so the view re-renders.
        /// </summary>
        public async void Handle(DashboardSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshDashboardSettings();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "row mb-3");
            __builder.AddAttribute(2, "draggable", "true");

            // A setting with IsDisplayed false gets no chart but keeps its place in the order
            // numbering.
            if (_sortedDashboardSettingDTOs != null)
            {
                foreach (var dashboardSettingDTO in _sortedDashboardSettingDTOs)
                {
                    if (dashboardSettingDTO.IsDisplayed)
                    {
                        __builder.AddContent(3, GetDasboardComponent(dashboardSettingDTO));
                    }
                }
            }
            else
            {
                __builder.OpenComponent<Allanor.WaveManager.Client.Components.SharedComponents.SpinnerComponent>(4);
                __builder.CloseComponent();
            }


            __builder.CloseElement();
        }



    }
}
