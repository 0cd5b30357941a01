/*
 * Shows and edits the collection settings as a form for users who pass the editor policy. The page
 * loads the current setting through the collect setting service and keeps it in a field that the
 * hand-built render tree binds to. Save first checks two cross-field rules, then sends the model
 * to the update API. Reset asks for confirmation in a modal, then calls the reset API. Toasts
 * report failures and successful resets. The component also listens for a settings-updated signal,
 * and when it arrives it reloads the model and clears the unsaved-changes flag.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]

    public class CollectSettingPage : WMComponentBase, IListener<CollectSettingUpdatedWebAssemblySignal>
    {
        public const string PAGE_URL = "/Settings/Collect";
        /// <summary>
        /// True once any numeric field fires a change, and it makes the Save button render in
        /// warning style. It goes back to false only when the settings are reloaded, not after a
        /// save.
        /// </summary>
        private bool _isSettingUpdated = false;
        /// <summary>
        /// Stays null until the first load finishes, and the render tree shows a spinner while it
        /// is null. Every form field reads and writes this instance.
        /// </summary>
        private CollectSettingDTO? _currentCollectSetting;
        /// <summary>
        /// Holds the messages from the last cross-field validation, which are rendered in red above
        /// the form. The list is cleared at the start of each validation, so messages never pile up
        /// across saves.
        /// </summary>
        private List<string> _currentCollectSettingErrors = new();

        [Inject]
        private IStringLocalizer<CollectSettingPage> _localize { get; set; }
        [Parameter]
        public EventCallback<CollectSettingDTO> SaveCollectSettingChanges { get; set; }
        [Inject]
        private IModalService _modalService { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }
        [Inject]
        private CollectSettingService _collectSettingService { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await RefreshCollectSettings();
        }

        /// <summary>
        /// Called on first initialization and again from the update signal handler. The form is
        /// bound to the new DTO built here from the fetched item, and the unsaved flag is cleared.
        /// </summary>
        private async Task RefreshCollectSettings()
        {
            CollectSettingDTO? collectSetting = await _collectSettingService.GetCurrentItemAsync();
            _currentCollectSetting = new CollectSettingDTO(collectSetting);
            _isSettingUpdated = false;

            // Needed on the signal path, which does not come from a component event and so gets no
            // automatic re-render.
            StateHasChanged();
        }

        /// <summary>
        /// Verify if the collect model is valid
        /// </summary>
        /// <returns>True if the collect model is valid</returns>
        private bool IsCurrentCollectModelValid()
        {
            // Inactivity is stored in minutes and unreachability in seconds, so minutes are
            // multiplied by 60 before comparing. For example, 2 minutes gives 120 s, which is less
            // than 150 s and adds an error, while equal values pass. The interval rule also passes
            // equal values: collection 10 s with transfer 10 s is accepted.
            _currentCollectSettingErrors.Clear();
            // Check if the inactivity timeout is greater than the unreachability timeout
            if (_currentCollectSetting.ProductInactivityTimeout_M * 60 < _currentCollectSetting.ProductUnreachabilityTimeout_S)
            {
                _currentCollectSettingErrors.Add(_localize["The inactivity timeout must be greater than the unreachability timeout"]);
            }

            // Check if the status transfer interval is greater than the collection interval
            if (_currentCollectSetting.ProductStatusTransferInterval_S < _currentCollectSetting.ProductStatusCollectionInterval_S)
            {
                _currentCollectSettingErrors.Add(_localize["The statistics transfer interval must be greater than the collection interval"]);
            }

            if (_currentCollectSettingErrors.Any())
            {
                // Forces a re-render so the new error list shows up before the method returns
                // false.
                StateHasChanged();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing is sent when validation fails. On a successful update no toast is shown, and the
        /// unsaved flag stays set.
        /// </summary>
        private async Task OnSaveChangesClicked()
        {
            if (IsCurrentCollectModelValid())
            {
                UpdateOperationResponseDTO response = await _collectSettingService.UpdateItemAPI(_currentCollectSetting);

                // A null response is treated as no reply from the server, which is separate from a
                // reply that reports a failure.
                if (response != null)
                {
                    if (!response.IsUpdated)
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
            }
        }

        /// <summary>
        /// The modal's Result task finishes only when the user closes the dialog, so the reset call
        /// waits for that answer.
        /// </summary>
        private async Task OnResetClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to reset the collect settings ?"].Value);
            var messageBox = _modalService.Show<ConfirmationComponent>(_localize["Reset collect settings"], parameters);
            // Wait for the user to reply. If cancel exit the command
            ModalResult result = await messageBox.Result;

            if (result != null && !result.Cancelled)
            {
                // The modal returns its answer as data and it is compared by name with the OK
                // member, so any other reply or missing data leaves the settings untouched.
                if (result.Data?.ToString() == nameof(ConfirmationComponent.ModalResult.OKResult))
                {
                    ResetOperationResponseDTO response = await _collectSettingService.ResetItemAPI();
                    if (response != null)
                    {
                        if (response.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The collect settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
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
        /// Only marks the form dirty. The actual value is written through each field's ValueChanged
        /// callback.
        /// </summary>
        private void OnSettingChanged(ChangeEventArgs args)
        {
            _isSettingUpdated = true;
            StateHasChanged();
        }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// This is async void because the listener interface's Handle returns void, so an exception
        /// thrown by the reload is not seen by the signal's sender.
        /// </summary>
        public async void Handle(CollectSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshCollectSettings();
            StateHasChanged();
        }

        /// <summary>
        /// The markup is built by hand, so sequence numbers are fixed per source position and must
        /// stay unique and stable within this method so the diffing can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");

            if (_currentCollectSetting == null)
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
                // Warning style tells the user there are changes that have not been saved.
                builder.AddAttribute(12, "class", _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary");
                // Because the callback is created with this component as receiver, the page
                // re-renders after the handler completes, which also shows cleared validation
                // errors.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                builder.AddMarkupContent(14, "<i class=\"fas fa-save me-1\"></i>");
                builder.AddContent(15, _localize["Save"].Value);
                builder.CloseElement();

                builder.AddMarkupContent(16, "&nbsp;");

                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", "btn btn-outline-secondary");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddMarkupContent(20, "<i class=\"fas fa-undo me-1\"></i>");
                builder.AddContent(21, _localize["Reset"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card-body overflow-auto");
                builder.OpenComponent<EditForm>(24);
                builder.AddComponentParameter(25, "Model", _currentCollectSetting);
                // The EditContext argument is ignored, and the method group is returned as the
                // form's child fragment. Its sequence numbers start again at 0 because it is a
                // separate fragment.
                builder.AddComponentParameter(26, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Attribute-based validation runs through the EditForm alongside the cross-field
            // errors in the list above.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            if (_currentCollectSettingErrors.Any())
            {
                builder.OpenElement(2, "div");
                builder.OpenElement(3, "ul");
                // The same sequence numbers are reused for each item, which is valid because they
                // mark the source position rather than the instance.
                foreach (string error in _currentCollectSettingErrors)
                {
                    builder.OpenElement(4, "li");
                    builder.AddAttribute(5, "style", "color:red");
                    builder.AddContent(6, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(7, "fieldset");
            builder.AddAttribute(8, "class", "form-group border p-3");
            builder.OpenElement(9, "legend");
            builder.AddAttribute(10, "class", "w-auto h3");
            builder.AddContent(11, _localize["General"].Value);
            builder.CloseElement();

            // The current value, a setter lambda and an accessor expression together stand in for
            // a two-way binding on each field.
            BuildSettingField(builder, 12, "form-group", "inputProductUnreachabilityTimeout",
                "Product unreachability timeout (seconds)", "999",
                _currentCollectSetting.ProductUnreachabilityTimeout_S,
                value => _currentCollectSetting.ProductUnreachabilityTimeout_S = value,
                () => _currentCollectSetting.ProductUnreachabilityTimeout_S);

            // Inactivity is entered in minutes with a larger maximum than the second-based fields.
            // Validation converts it to seconds for comparison.
            BuildSettingField(builder, 13, "form-group", "inputProductInactivityTimeout",
                "Product inactivity timeout (minutes)", "999999",
                _currentCollectSetting.ProductInactivityTimeout_M,
                value => _currentCollectSetting.ProductInactivityTimeout_M = value,
                () => _currentCollectSetting.ProductInactivityTimeout_M);

            builder.CloseElement();

            builder.OpenElement(14, "fieldset");
            builder.AddAttribute(15, "class", "form-group border p-3");
            builder.OpenElement(16, "legend");
            builder.AddAttribute(17, "class", "w-auto h3");
            builder.AddContent(18, _localize["Statistics"].Value);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "form-row");

            BuildSettingField(builder, 21, "form-group col-md-6", "inputProductStatusCollectionInterval",
                "Collection interval (seconds)", "999",
                _currentCollectSetting.ProductStatusCollectionInterval_S,
                value => _currentCollectSetting.ProductStatusCollectionInterval_S = value,
                () => _currentCollectSetting.ProductStatusCollectionInterval_S);

            BuildSettingField(builder, 22, "form-group col-md-6", "inputProductStatusTransferInterval",
                "Transfer interval (seconds)", "999",
                _currentCollectSetting.ProductStatusTransferInterval_S,
                value => _currentCollectSetting.ProductStatusTransferInterval_S = value,
                () => _currentCollectSetting.ProductStatusTransferInterval_S);

            // Closes the form-row div and then the Statistics fieldset.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The caller's sequence number becomes a region, so the inner numbers 0 to 13 can repeat
        /// for every field without clashing with the caller's frames.
        /// </summary>
        private void BuildSettingField(RenderTreeBuilder builder, int sequence, string cssClass, string inputId, string label,
            string max, int value, Action<int> setValue, Expression<Func<int>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", inputId);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputNumber<int>>(5);
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "id", inputId);
            // The min and max values are strings passed through as HTML input attributes, so the
            // browser enforces them, not this component.
            builder.AddAttribute(8, "min", "1");
            builder.AddAttribute(9, "max", max);
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            // Value, ValueChanged and ValueExpression are the three parameters that a two-way
            // binding normally generates. ValueExpression lets the EditForm identify the field for
            // validation state.
            builder.AddComponentParameter(11, "Value", value);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            builder.AddComponentParameter(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
