/*
 * Renders a modal form for creating a dashboard setting and posts it to the server. OnInitialized
 * builds a view model that defaults to the DeviceState type and is displayed, and BuildRenderTree
 * binds the form to it. The two select elements write back through their onchange handlers, the
 * title goes through an InputText two-way binding, and the Create button runs onSaveClicked.
 * onSaveClicked sends the view model to the setting service. On a created response it shows a
 * success toast and closes the surrounding Blazored modal; otherwise it shows an error toast and
 * leaves the form open.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel;
using Allanor.WaveManager.Client.Components.SharedComponents;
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

namespace Allanor.WaveManager.Client.Components.DashboardSettingComponents
{
    public class DashboardSettingCreationComponent : WMComponentBase
    {
        #region members
        /// <summary>
        /// Single form model shared by the render tree, the change handlers and the save call;
        /// every edit changes this instance in place, and the same object is sent to the server.
        /// </summary>
        private DashboardSettingVM _dashboardSettingVM;
        #endregion

        #region Properties
        /// <summary>
        /// Supplied by the Blazored modal host when this component is shown in a modal; closing it
        /// completes the Result that the opener awaits.
        /// </summary>
        [CascadingParameter] public BlazoredModalInstance _blazoredModalInstance { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IStringLocalizer<DashboardSettingCreationComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private DashboardSettingService _dashboardSettingService { get; set; }
        #endregion

        #region BlazorMethods
        protected override void OnInitialized()
        {
            // A user who changes nothing creates a visible device-state setting. ChartType is not
            // set here, so it keeps whatever the view model gives it, and that value decides which
            // chart option is preselected.
            _dashboardSettingVM = new DashboardSettingVM(new())
            {
                Type = EDashboardSettingType.DeviceState,
                IsDisplayed = true
            };

            base.OnInitialized();
        }

        private void onDashboardSettingTypeChanged(ChangeEventArgs e)
        {
            // Option values are the enum's integer values written as text, so e.Value arrives as a
            // string such as "3" that is parsed and cast back; an option written with value (int)X
            // yields X again.
            _dashboardSettingVM.Type = (EDashboardSettingType)Convert.ToInt32(e.Value.ToString());

            // Re-renders so the selected flags on the options follow the new value.
            StateHasChanged();
        }
        private void onDashboardChartTypeChanged(ChangeEventArgs e)
        {
            _dashboardSettingVM.ChartType = (EDashboardChartType)Convert.ToInt32(e.Value.ToString());

            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to their source position so the renderer's diff
        /// can match frames between renders. The loops reuse 20–23 and 40–43 for every option
        /// because each iteration comes from the same code position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Shows a centered spinner in place of the form while no view model exists.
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
            // EditForm builds its EditContext from this model, and the InputText below uses that
            // context for field tracking.
            builder.AddComponentParameter(7, "Model", _dashboardSettingVM);
            // The child content is a RenderFragment<EditContext> that writes into its own builder;
            // the context argument is not read.
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // dashboard type
                formBuilder.OpenElement(10, "div");
                formBuilder.AddAttribute(11, "class", "mb-3");
                formBuilder.OpenElement(12, "label");
                formBuilder.AddAttribute(13, "for", "dashboardType");
                formBuilder.AddAttribute(14, "class", "form-label");
                formBuilder.AddContent(15, _localize["Dashboard type"].Value);
                formBuilder.CloseElement();
                formBuilder.OpenElement(16, "select");
                formBuilder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onDashboardSettingTypeChanged));
                formBuilder.AddAttribute(18, "id", "dashboardType");
                formBuilder.AddAttribute(19, "class", "form-select");
                // One option per enum member, in the order Enum.GetValues returns them, labelled
                // with the member's description looked up through the localizer.
                foreach (EDashboardSettingType settingType in Enum.GetValues<EDashboardSettingType>())
                {
                    formBuilder.OpenElement(20, "option");
                    formBuilder.AddAttribute(21, "value", (int)settingType);
                    // Blazor leaves out a boolean attribute whose value is false, so only the
                    // option matching the current Type carries selected.
                    formBuilder.AddAttribute(22, "selected", _dashboardSettingVM.Type == settingType);
                    formBuilder.AddContent(23, _localize[settingType.GetDescription()].Value);
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                // dashboard chart
                formBuilder.OpenElement(30, "div");
                formBuilder.AddAttribute(31, "class", "mb-3");
                formBuilder.OpenElement(32, "label");
                formBuilder.AddAttribute(33, "for", "dashboardChart");
                formBuilder.AddAttribute(34, "class", "form-label");
                formBuilder.AddContent(35, _localize["Dashboard chart"].Value);
                formBuilder.CloseElement();
                formBuilder.OpenElement(36, "select");
                formBuilder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onDashboardChartTypeChanged));
                formBuilder.AddAttribute(38, "id", "dashboardChart");
                formBuilder.AddAttribute(39, "class", "form-select");
                foreach (EDashboardChartType chartType in Enum.GetValues<EDashboardChartType>())
                {
                    formBuilder.OpenElement(40, "option");
                    formBuilder.AddAttribute(41, "value", (int)chartType);
                    formBuilder.AddAttribute(42, "selected", _dashboardSettingVM.ChartType == chartType);
                    formBuilder.AddContent(43, _localize[chartType.GetDescription()].Value);
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                // dashboard title
                formBuilder.OpenElement(50, "div");
                formBuilder.AddAttribute(51, "class", "mb-4");
                formBuilder.OpenElement(52, "label");
                formBuilder.AddAttribute(53, "for", "dashboardTitle");
                formBuilder.AddAttribute(54, "class", "form-label");
                formBuilder.AddContent(55, _localize["Dashboard title"].Value);
                formBuilder.CloseElement();
                formBuilder.OpenComponent<InputText>(56);
                formBuilder.AddComponentParameter(57, "class", "form-control");
                formBuilder.AddComponentParameter(58, "id", "dashboardTitle");
                formBuilder.AddComponentParameter(59, "Value", _dashboardSettingVM.Title);
                formBuilder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dashboardSettingVM.Title = value));
                // InputText needs ValueExpression to identify the field it edits in the
                // EditContext; without it the component throws when rendered.
                formBuilder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => _dashboardSettingVM.Title));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                // actions
                formBuilder.OpenElement(70, "div");
                formBuilder.OpenElement(71, "div");
                formBuilder.AddAttribute(72, "class", "d-flex justify-content-around mt-4");
                formBuilder.OpenElement(73, "button");
                // Saving runs from this click callback; no submit handler is passed to the
                // EditForm.
                formBuilder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onSaveClicked));
                formBuilder.AddAttribute(75, "class", "btn btn-primary");
                formBuilder.AddContent(76, _localize["Create"].Value);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the whole view model to CreateItemAPI and branches on the answer. Null means no
        /// response; IsCreated true shows a success toast and closes the modal; false shows the
        /// server's ErrorMessage and keeps the entered values for another try.
        /// </summary>
        private async void onSaveClicked()
        {
            CreateOperationResponseDTO response = await _dashboardSettingService.CreateItemAPI(_dashboardSettingVM);

            if (response != null)
            {
                if (response.IsCreated)
                {
                    _toastService.ShowSuccess(_localize["A new dashboard setting has been created."]);
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                {
                    // The localizer key is built by appending the server's ErrorMessage to the
                    // fixed text, so the key differs for each message.
                    _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }
        #endregion
    }
}
