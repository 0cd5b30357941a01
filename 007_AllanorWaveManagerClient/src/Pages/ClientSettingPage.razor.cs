/*
 * Blazor page for viewing and editing the client preference settings. It loads the current setting
 * into _currentClientSetting and renders a form bound to that object: a checkbox and three text
 * fields for printing, plus six color pickers for product and configuration states. Every input
 * change also sets _isSettingUpdated, which turns the Save button to warning style until the next
 * reload. Save and Reset call ClientSettingService and report failures through toasts, and an
 * incoming ClientSettingUpdatedWebAssemblySignal reloads the model. The markup is built by hand in
 * BuildRenderTree, which hands the form body to BuildFormContent and two region-scoped helpers.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.Modal.Services;
using Blazored.Modal;
using Blazored.Toast.Services;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The route comes from the PAGE_URL constant, so other code can link to the page without
    /// repeating the path; only users meeting the "IsEditor" policy can open it.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public class ClientSettingPage : WMComponentBase, IListener<ClientSettingUpdatedWebAssemblySignal>
    {
        #region Fields

        public const string PAGE_URL = "/Settings/Preferences";

        /// <summary>
        /// Set by OnSettingChanged and cleared only by RefreshClientSettings, so a successful save
        /// leaves it true; it only picks the Save button's CSS class.
        /// </summary>
        bool _isSettingUpdated;

        /// <summary>
        /// Null until the first load finishes, and BuildRenderTree shows a spinner while it is
        /// null. Every input writes straight into this instance, so unsaved edits live here.
        /// </summary>
        ClientSettingDTO _currentClientSetting;

        #endregion

        #region Parameters
        [Parameter]
        public EventCallback<ClientSettingDTO> SaveClientSettingChanges { get; set; }

        #endregion
        #region Dependency Injection
        [Inject]
        IStringLocalizer<ClientSettingPage> _localize { get; set; }

        [Inject]
        IModalService _modalService { get; set; }

        [Inject]
        IToastService _toastService { get; set; }

        [Inject]
        IJSRuntime JSRuntime { get; set; }

        [Inject]
        ClientSettingService _clientSettingService { get; set; }

        #endregion

        /// <summary>
        /// The first render runs before this await completes, which is why the null check on
        /// _currentClientSetting is needed.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await RefreshClientSettings();
        }

        async Task RefreshClientSettings()
        {
            var returnedClientSetting = await _clientSettingService.GetCurrentItemAsync();
            // A new ClientSettingDTO is built from the returned value, so the form binds to this
            // new instance rather than to the object the service handed back.
            _currentClientSetting = new ClientSettingDTO(returnedClientSetting);
            _isSettingUpdated = false;
            // Needed when the call comes from Handle, which is not a Blazor UI event and so does
            // not trigger a re-render by itself.
            StateHasChanged();
        }

        async Task OnSaveChangesClicked()
        {
            // A null result is treated as no response. IsUpdated false shows the server's error
            // message. Success shows no toast and does not clear _isSettingUpdated.
            var saveResultDTO = await _clientSettingService.UpdateItemAPI(_currentClientSetting);

            if (saveResultDTO != null)
            {
                if (!saveResultDTO.IsUpdated)
                {
                    _toastService.ShowError(_localize["An error has occured, error : " + saveResultDTO.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }

        async Task OnResetClicked()
        {
            var modalParameters = new ModalParameters();
            // nameof ties the key to the ConfirmationComponent parameter name, so renaming that
            // parameter keeps this binding working.
            modalParameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to reset the preference settings ?"].Value);

            // Awaiting Result suspends until the modal closes, whether by confirmation or
            // cancellation.
            var modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset preference settings"], modalParameters).Result;

            // Proceeds only if the modal returned something, was not cancelled, and its Data
            // renders as the OKResult value; any other outcome does nothing.
            if (modalResult != null && !modalResult.Cancelled)
            {
                if (modalResult.Data?.ToString() == ConfirmationComponent.ModalResult.OKResult.ToString())
                {

                    // No reload follows here, so the form keeps showing the previous values until
                    // RefreshClientSettings runs, for example through Handle.
                    var resetResultDTO = await _clientSettingService.ResetItemAPI();

                    if (resetResultDTO != null)
                    {
                        if (resetResultDTO.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The preference settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error : " + resetResultDTO.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }

        /// <summary>
        /// Wired to the checkbox and text inputs through "oninput" and to the color pickers through
        /// "OnChange", so it marks the form dirty and re-renders on each edit.
        /// </summary>
        void OnSettingChanged()
        {
            _isSettingUpdated = true;
            StateHasChanged();
        }

        #region "IListener implementation"
        /// <summary>
        /// The IListener contract returns void, so the method is async void: the caller gets
        /// control back before the reload finishes. The reload replaces the model and clears the
        /// dirty flag, which drops any unsaved edits in the form.
        /// </summary>
        public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshClientSettings();
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the diffing stays stable. The
            // spinner branch uses 6 and the form branch starts at 7, so the two branches never
            // share a number.
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");

            if (_currentClientSetting == null)
            {
                builder.OpenComponent<SpinnerComponent>(6);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", " card-tools ms-auto");

                builder.OpenElement(11, "button");
                // Example: after any edit _isSettingUpdated is true and the button gets "btn
                // btn-warning"; after a reload it goes back to "btn btn-outline-secondary".
                builder.AddAttribute(12, "class", _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary");
                // Passing this as the receiver makes the component re-render on its own once the
                // async handler completes.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                builder.AddMarkupContent(14, "<i class=\"fas fa-save me-1\"></i> ");
                builder.AddContent(15, _localize["Save"].Value);
                builder.CloseElement();

                builder.AddMarkupContent(16, " &nbsp; ");

                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "btn btn-outline-secondary");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddMarkupContent(20, "<i class=\"fas fa-undo me-1\"></i> ");
                builder.AddContent(21, _localize["Reset"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card-body overflow-auto");
                // The lambda ignores the EditContext it is given and returns BuildFormContent as
                // the fragment; the inputs reach the context through EditForm's cascade instead.
                RenderFragment<EditContext> formContent = context => BuildFormContent;
                builder.OpenComponent<EditForm>(24);
                // EditForm builds its EditContext from this Model. When a reload swaps in a new
                // instance, EditForm receives a different Model on the next render.
                builder.AddAttribute(25, "Model", _currentClientSetting);
                builder.AddAttribute(26, "ChildContent", formContent);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        void BuildFormContent(RenderTreeBuilder builder)
        {
            // Both validator components depend on the EditContext cascaded by EditForm, so they
            // only work inside its ChildContent. DataAnnotationsValidator checks the attributes
            // declared on ClientSettingDTO.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            // Printing
            builder.OpenElement(2, "fieldset");
            builder.AddAttribute(3, "class", "form-group border p-3");
            builder.OpenElement(4, "legend");
            builder.AddAttribute(5, "class", "w-auto h3");
            builder.AddContent(6, _localize["Printing"].Value);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-group");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(11);
            builder.AddAttribute(12, "class", "form-check-input");
            builder.AddAttribute(13, "id", "inputIsHeaderIncludedOnEachPage");
            // InputCheckbox passes unmatched attributes on to the underlying input element, so
            // this "oninput" handler fires alongside the component's own ValueChanged update.
            builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddAttribute(15, "Value", _currentClientSetting.IsHeaderIncludedOnEachPage);
            // Value, ValueChanged and ValueExpression together reproduce what @bind-Value would
            // generate: the callback writes the new value into the model.
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _currentClientSetting.IsHeaderIncludedOnEachPage = value));
            // InputBase components need ValueExpression to identify the bound field for
            // validation, and they throw if it is missing.
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<bool>>)(() => _currentClientSetting.IsHeaderIncludedOnEachPage));
            builder.CloseComponent();
            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "for", "inputIsHeaderIncludedOnEachPage");
            builder.AddContent(20, _localize["Included in each page"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Each helper call gets its own outer sequence number (21, 22, 23), and each call
            // opens its own region.
            BuildTextInput(builder, 21, "inputHeader", "Header", _currentClientSetting.Header,
                value => _currentClientSetting.Header = value, () => _currentClientSetting.Header);
            BuildTextInput(builder, 22, "inputFooter", "Footer", _currentClientSetting.Footer,
                value => _currentClientSetting.Footer = value, () => _currentClientSetting.Footer);
            BuildTextInput(builder, 23, "inputWatermark", "Watermark", _currentClientSetting.Watermark,
                value => _currentClientSetting.Watermark = value, () => _currentClientSetting.Watermark);
            builder.CloseElement();

            // Product state colors
            builder.OpenElement(24, "fieldset");
            builder.AddAttribute(25, "class", "form-group border p-3");
            builder.OpenElement(26, "legend");
            builder.AddAttribute(27, "class", "w-auto h3");
            builder.AddContent(28, _localize["Product State Colors"].Value);
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "form-row");
            // The color pickers are bound through a Color and ColorChanged pair without an
            // expression, and they mark the form dirty through OnChange.
            BuildColorPicker(builder, 31, "inputOnlineColor", "Online products", _currentClientSetting.OnlineColor,
                value => _currentClientSetting.OnlineColor = value);
            BuildColorPicker(builder, 32, "inputUnreachableColor", "Unreachable products", _currentClientSetting.UnreachableColor,
                value => _currentClientSetting.UnreachableColor = value);
            BuildColorPicker(builder, 33, "inputWaitingForConnectionColor", "Waiting for connection", _currentClientSetting.WaitingForConnectionColor,
                value => _currentClientSetting.WaitingForConnectionColor = value);
            builder.CloseElement();
            builder.CloseElement();

            // Product configuration state colors
            builder.OpenElement(34, "fieldset");
            builder.AddAttribute(35, "class", "form-group border p-3");
            builder.OpenElement(36, "legend");
            builder.AddAttribute(37, "class", "w-auto h3");
            builder.AddContent(38, _localize["Product Configuration State Colors"].Value);
            builder.CloseElement();
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-row");
            BuildColorPicker(builder, 41, "inputValidColor", "Valid product configurations", _currentClientSetting.ValidColor,
                value => _currentClientSetting.ValidColor = value);
            BuildColorPicker(builder, 42, "inputConfiguredColor", "Modified product configurations", _currentClientSetting.ConfiguredColor,
                value => _currentClientSetting.ConfiguredColor = value);
            BuildColorPicker(builder, 43, "inputWarningColor", "Warning product configurations", _currentClientSetting.WarningColor,
                value => _currentClientSetting.WarningColor = value);
            builder.CloseElement();
            builder.CloseElement();
        }

        void BuildTextInput(RenderTreeBuilder builder, int sequence, string id, string label, string value,
            Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            // OpenRegion gives the helper its own sequence-number scope, so its internal numbers 0
            // to 11 can repeat across calls and do not collide with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputText>(5);
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "id", id);
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            // The current value is passed in separately from valueExpression; both come from the
            // same property at each call site.
            builder.AddAttribute(9, "Value", value);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(11, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        void BuildColorPicker(RenderTreeBuilder builder, int sequence, string id, string label, string color,
            Action<string> setColor)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group col-md-4");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<ColorPickerComponent>(5);
            builder.AddAttribute(6, "Class", "form-control");
            builder.AddAttribute(7, "Id", id);
            // The non-generic Factory.Create overload produces an EventCallback with no argument,
            // which fits the parameterless OnSettingChanged.
            builder.AddAttribute(8, "OnChange", EventCallback.Factory.Create(this, OnSettingChanged));
            builder.AddAttribute(9, "Color", color);
            builder.AddAttribute(10, "ColorChanged", EventCallback.Factory.Create<string>(this, setColor));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion
    }
}
