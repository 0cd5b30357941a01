/*
 * Renders a modal form for changing a dashboard setting's chart type and title, and saves it
 * through DashboardSettingService. The tree is built by hand with RenderTreeBuilder. A spinner is
 * shown while there is no view model; otherwise an EditForm is shown, with content from
 * buildFormContent. The select and the text input change only _chartType and _title. Saving copies
 * both into the view model, sends its wrapped DTO, and puts the old values back unless the server
 * confirms the update. On success a toast is shown and the cascaded modal is closed.
 */
using Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.DashboardSettingComponents
{
    public class DashboardSettingUpdateComponent : WMComponentBase
    {
        #region attributes

        /// <summary>
        /// The same object as the DashboardSettingVM parameter, captured once when the component
        /// initializes.
        /// </summary>
        private DashboardSettingVM _dashboardSettingVM;

        private string _title;

        private EDashboardChartType _chartType;

        #endregion attributes

        #region cascading parameters

        /// <summary>
        /// Supplied by the enclosing Blazored modal and used only to close it after a successful
        /// save.
        /// </summary>
        [CascadingParameter] public BlazoredModalInstance _blazoredModalInstance { get; set; }

        #endregion cascading parameters

        #region parameters

        [Parameter] public DashboardSettingVM DashboardSettingVM { get; set; }

        #endregion parameters

        #region injections

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject] private IStringLocalizer<DashboardSettingUpdateComponent> _localize { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        [Inject] private DashboardSettingService _dashboardSettingService { get; set; }

        #endregion injections

        #region override methods

        protected override void OnInitialized()
        {
            // The view model is kept by reference; form edits are held in local fields and are
            // written into it only while saving, and kept only if the update succeeds.
            _dashboardSettingVM = DashboardSettingVM;
            // With no view model, the two edit fields keep their defaults and BuildRenderTree
            // shows only the spinner.
            if (_dashboardSettingVM != null)
            {
                _title = _dashboardSettingVM.Title;
                _chartType = _dashboardSettingVM.ChartType;
            }

            // OnInitialized runs once per component instance, so a view model passed in later does
            // not reload _title and _chartType.
            base.OnInitialized();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 2 here and 3 to 8 below stay distinct, because Blazor diffs
            // frames by these fixed numbers at each source location.
            if (_dashboardSettingVM == null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex justify-content-center p-4");
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card shadow-sm p-4");
            builder.AddAttribute(5, "style", "min-width:500px;");
            builder.OpenComponent<EditForm>(6);
            builder.AddComponentParameter(7, "Model", _dashboardSettingVM);
            // The EditContext argument is ignored, and the method group serves as the fragment. It
            // has its own sequence space, which is why buildFormContent restarts at 0.
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment<EditContext>)(context => buildFormContent));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion override methods

        #region methods

        private void buildFormContent(RenderTreeBuilder builder)
        {
            // dashboard type (read only)
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, _localize["Dashboard type"].Value);
            builder.CloseElement();
            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "class", "form-select");
            // The setting type is shown but cannot be changed. Its one option holds the localized
            // description of the current Type.
            builder.AddAttribute(7, "disabled");
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "selected");
            builder.AddContent(10, _localize[_dashboardSettingVM.Type.GetDescription()].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // dashboard chart
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-3");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "for", "dashboardChart");
            builder.AddAttribute(15, "class", "form-label");
            builder.AddContent(16, _localize["Dashboard chart"].Value);
            builder.CloseElement();
            builder.OpenElement(17, "select");
            // The handler receives the value of the chosen option, which is the chart type's
            // integer as text.
            builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onDashboardChartTypeChanged));
            builder.AddAttribute(19, "id", "dashboardChart");
            builder.AddAttribute(20, "class", "form-select");
            // One option is added per enum value. Only the value equal to _chartType gets
            // "selected", so the list opens on the current choice.
            foreach (EDashboardChartType chartType in Enum.GetValues(typeof(EDashboardChartType)))
            {
                builder.OpenElement(21, "option");
                builder.AddAttribute(22, "value", (int)chartType);
                if (_chartType == chartType)
                    builder.AddAttribute(23, "selected");
                builder.AddContent(24, _localize[chartType.GetDescription()].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // dashboard title
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "mb-4");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "for", "dashboardTitle");
            builder.AddAttribute(29, "class", "form-label");
            builder.AddContent(30, _localize["Dashboard title"].Value);
            builder.CloseElement();
            builder.OpenComponent<InputText>(31);
            builder.AddComponentParameter(32, "class", "form-control");
            builder.AddComponentParameter(33, "id", "dashboardTitle");
            builder.AddComponentParameter(34, "Value", _title);
            // The setter writes into the local edit field; the view model is updated on save.
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _title = value; }));
            // InputText requires ValueExpression and throws without it. The expression points at
            // _title, which is the field the form binds.
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => _title));
            builder.CloseComponent();
            builder.CloseElement();

            // save
            builder.OpenElement(37, "div");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-flex justify-content-around mt-4");
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onSaveClicked));
            builder.AddAttribute(42, "class", "btn btn-primary");
            builder.AddContent(43, _localize["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void onDashboardChartTypeChanged(ChangeEventArgs e)
        {
            // For example, an option value of "2" becomes chart type 2. A value that is not a
            // number makes Convert.ToInt32 throw FormatException.
            _chartType = (EDashboardChartType)Convert.ToInt32(e.Value.ToString());

            // Re-rendering moves the "selected" attribute to the newly chosen option.
            StateHasChanged();
        }

        private async void onSaveClicked()
        {
            // The original values are saved first so that the finally block can restore them.
            EDashboardChartType originalChartType = _dashboardSettingVM.ChartType;
            string originalTitle = _dashboardSettingVM.Title;
            _dashboardSettingVM.ChartType = _chartType;
            _dashboardSettingVM.Title = _title;

            UpdateOperationResponseDTO response = null;
            try
            {
                // The cast returns the DTO wrapped by the view model, so the object sent already
                // holds the new chart type and title.
                response = await _dashboardSettingService.UpdateItemAPI((DashboardSettingDTO)_dashboardSettingVM);
            }
            finally
            {
                // This block restores the originals when there is no response, when the update is
                // refused, or when the call throws. In the last case the exception still
                // propagates afterwards.
                if (response == null || !response.IsUpdated)
                {
                    _dashboardSettingVM.ChartType = originalChartType;
                    _dashboardSettingVM.Title = originalTitle;
                }
            }

            // A null response means nothing came back. Otherwise IsUpdated decides between closing
            // the modal and reporting the server's message.
            if (response != null)
            {
                if (response.IsUpdated)
                {
                    // This assigns the same reference the parameter already holds, so the parent
                    // sees the saved values through the shared object.
                    DashboardSettingVM = _dashboardSettingVM;

                    _toastService.ShowSuccess(_localize["The selected dashboard setting is updated."]);
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                    _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
            }
            else
                _toastService.ShowError(_localize["No response from server"]);
        }

        #endregion methods
    }
}
