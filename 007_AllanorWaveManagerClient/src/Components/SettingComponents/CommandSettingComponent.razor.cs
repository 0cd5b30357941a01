/*
 * Edits the single current command setting in a card. It loads the setting from
 * CommandSettingService into a working object, shows its integer fields in an EditForm, and writes
 * each edit straight into that object. Save runs a local cross-field check before sending the
 * object to UpdateItemAPI. Reset asks for confirmation in a modal, then calls ResetItemAPI, and
 * failures are reported by toasts. A CommandSettingUpdatedWebAssemblySignal reloads the object
 * from the service, which discards unsaved edits and clears the changed flag.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    /// <summary>
    /// Implements IListener so that Handle runs each time a CommandSettingUpdatedWebAssemblySignal
    /// is pushed to this component.
    /// </summary>
    public class CommandSettingComponent : WMComponentBase, IListener<CommandSettingUpdatedWebAssemblySignal>
    {
        #region Parameters

        [Parameter]
        public EventCallback<CommandSettingDTO> SaveCommandSettingChanges { get; set; }

        #endregion

        #region Injections

        [Inject]
        private IStringLocalizer<CommandSettingComponent> _localize { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private CommandSettingService _commandSettingService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Set to true by OnSettingChanged and back to false by each reload; its only effect is to
        /// switch the Save button between the warning and outline styles.
        /// </summary>
        private bool _isSettingUpdated;

        /// <summary>
        /// Built by passing the service result to a CommandSettingDTO constructor; null until the
        /// first load finishes, which makes the render show only a spinner. The form's setters
        /// write into this object directly.
        /// </summary>
        private CommandSettingDTO _currentCommandSetting;

        // The _delayTimeOnly will contain the local time of the delayed status setting update only,
        // It's used to avoid conversion mistake in the two way data binding
        // between DateTime and TimeOnly
        private TimeOnly? _delayTimeOnly;

        #endregion

        #region Initializers

        protected override async Task OnInitializedAsync()
        {
            await RefreshCommandSettings();
        }

        #endregion

        #region ParametersSetter

        protected override async Task OnParametersSetAsync()
        {
            // DelayedStatusSettingUpdateTime_Utc is a UTC time of day; adding it to today's UTC
            // midnight and converting gives the local clock time. In a UTC+2 zone, 22:00 UTC
            // becomes 00:00 on the next local day, and only the 00:00 time of day is kept. Blazor
            // runs this after OnInitializedAsync has completed, so the working object is already
            // loaded here.
            DateTime delayDateTime = DateTime.UtcNow.Date.Add(_currentCommandSetting.DelayedStatusSettingUpdateTime_Utc).ToLocalTime();
            _delayTimeOnly = TimeOnly.FromTimeSpan(delayDateTime.TimeOfDay);
            this.StateHasChanged();
        }

        #endregion

        #region UI Events

        private void OnStatusSettingsUpdateTimeChanged(ChangeEventArgs args)
        {
            // Reverses the conversion in OnParametersSetAsync: the local time of day is placed on
            // today's local date and converted to UTC. In UTC+2, 00:30 local becomes 22:30 UTC on
            // the previous day, and only 22:30 is stored. Reading .Value throws when
            // _delayTimeOnly is null.
            DateTime delayTimeUTC = DateTime.Now.Date.Add(_delayTimeOnly.Value.ToTimeSpan()).ToUniversalTime();
            _currentCommandSetting.DelayedStatusSettingUpdateTime_Utc = delayTimeUTC.TimeOfDay;
            this.OnSettingChanged(args);
        }


        /// <summary>
        /// Replaces the working object and clears the changed flag, so any unsaved edits are lost.
        /// It is called at init and from Handle.
        /// </summary>
        private async Task RefreshCommandSettings()
        {
            var currentCommandSetting = await _commandSettingService.GetCurrentItemAsync();
            _currentCommandSetting = new CommandSettingDTO(currentCommandSetting);
            _isSettingUpdated = false;

            StateHasChanged();
        }

        #region Validations
        private List<string> _currentCommandSettingErrors = new();

        /// <summary>
        /// Clears the error list on every call, so messages for fixed problems disappear. One
        /// cross-field rule is checked: an error is added when Timeout_S is below
        /// PresignedUrlTimeout_S. So 30 against 60 fails, while 60 against 60 passes.
        /// </summary>
        private bool IsCurrentCommandModelValid()
        {
            _currentCommandSettingErrors.Clear();

            if (_currentCommandSetting.Timeout_S < _currentCommandSetting.PresignedUrlTimeout_S)
            {
                _currentCommandSettingErrors.Add(_localize["The command timeout must be greater than the presigned URL timeout"]);
            }

            if(_currentCommandSettingErrors.Any())
            {
                // Re-renders so that BuildCommandSettingForm lists the new errors in red.
                StateHasChanged();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing is sent while the local check fails. A successful update shows no toast and
        /// leaves _isSettingUpdated unchanged, because only RefreshCommandSettings clears it. A
        /// null response and an IsUpdated of false each produce an error toast.
        /// </summary>
        private async Task OnSaveChangesClicked()
        {
            if (IsCurrentCommandModelValid())
            {
                UpdateOperationResponseDTO? response = await _commandSettingService.UpdateItemAPI(_currentCommandSetting);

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
        /// The question is passed to ConfirmationComponent as its Text parameter, and the server
        /// reset runs only after the user confirms.
        /// </summary>
        private async Task OnResetClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset the command settings ?"].Value);

            ModalResult modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset command settings"], parameters).Result;

            // Continues only when the modal returns a result that is not cancelled and whose Data
            // reads as the name OKResult; any other close leaves the settings as they are.
            if (modalResult != null && !modalResult.Cancelled && modalResult.Data?.ToString() == nameof(ConfirmationComponent.ModalResult.OKResult))
            {
                // The working object is not reloaded here. A null response counts as no reply from
                // the server; otherwise IsReset chooses between the success toast and the error
                // toast.
                ResetOperationResponseDTO? response = await _commandSettingService.ResetItemAPI();

                if (response != null)
                {
                    if (response.IsReset)
                    {
                        _toastService.ShowSuccess(_localize["The command settings have been reset successfully."]);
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

        /// <summary>
        /// Shared handler that marks edits as pending and re-renders, which turns the Save button
        /// to the warning style.
        /// </summary>
        private void OnSettingChanged(ChangeEventArgs args)
        {
            _isSettingUpdated = true;

            this.StateHasChanged();
        }

        #endregion

        #endregion

        #region IListener

        /// <summary>
        /// Because this method is async void, the signal sender does not await it. The reload
        /// replaces the working object even while the user has unsaved edits.
        /// </summary>
        public async void Handle(CommandSettingUpdatedWebAssemblySignal obj)
        {
            await this.RefreshCommandSettings();
            this.StateHasChanged();
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The outer card always renders, and until the working object exists it holds only a
        /// spinner. Each call site uses a fixed sequence number so the diff can match elements
        /// across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");

            if (_currentCommandSetting == null)
            {
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", " card-tools ms-auto");

                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "class", _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                builder.AddContent(10, _localize["Save"].Value);
                builder.CloseElement();

                builder.AddMarkupContent(11, " &nbsp; ");

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "btn btn-outline-secondary");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddContent(15, _localize["Reset"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-body overflow-auto");
                builder.OpenComponent<EditForm>(18);
                builder.AddAttribute(19, "Model", _currentCommandSetting);
                // EditForm expects a RenderFragment<EditContext>. The context is ignored, and the
                // method group BuildCommandSettingForm serves as the fragment on every render.
                builder.AddAttribute(20, "ChildContent", (RenderFragment<EditContext>)(context => BuildCommandSettingForm));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the form in order: data-annotation validation and its summary, then the custom
        /// cross-field errors, then three fieldsets of number fields bound to the working object.
        /// </summary>
        private void BuildCommandSettingForm(RenderTreeBuilder formBuilder)
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(0);
            formBuilder.CloseComponent();
            formBuilder.OpenComponent<ValidationSummary>(1);
            formBuilder.CloseComponent();

            // Errors from IsCurrentCommandModelValid are kept in a plain list, not in the
            // EditContext, so ValidationSummary does not show them; they are rendered here
            // instead.
            if (_currentCommandSettingErrors.Any())
            {
                formBuilder.OpenElement(2, "div");
                formBuilder.OpenElement(3, "ul");
                foreach (string error in _currentCommandSettingErrors)
                {
                    // Every list item reuses sequence 4 inside the loop, which is the normal
                    // pattern for content repeated from one call site.
                    formBuilder.OpenElement(4, "li");
                    formBuilder.AddAttribute(5, "style", "color:red");
                    formBuilder.AddContent(6, error);
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }

            // Each fieldset takes its own sequence number in this builder. The field fragments
            // inside start again from 0, because content added as a RenderFragment gets its own
            // sequence region.
            formBuilder.AddContent(7, Fieldset(_localize["General"].Value, fields =>
            {
                // Each field receives three things: the current value, a setter lambda that writes
                // the DTO property, and an expression that names the same property.
                fields.AddContent(0, NumberField("inputTimeout", _localize["Command timeout (seconds)"].Value,
                    _currentCommandSetting.Timeout_S, value => _currentCommandSetting.Timeout_S = value, () => _currentCommandSetting.Timeout_S));
                fields.AddContent(1, NumberField("inputPresignedUrlTimeout", _localize["Presigned URL timeout (seconds)"].Value,
                    _currentCommandSetting.PresignedUrlTimeout_S, value => _currentCommandSetting.PresignedUrlTimeout_S = value, () => _currentCommandSetting.PresignedUrlTimeout_S));
            }));

            formBuilder.AddContent(8, Fieldset(_localize["Update retry"].Value, fields =>
            {
                fields.AddContent(0, NumberField("inputRetryNumber", _localize["Retry number"].Value,
                    _currentCommandSetting.RetryNumber, value => _currentCommandSetting.RetryNumber = value, () => _currentCommandSetting.RetryNumber));
                fields.AddContent(1, NumberField("inputRetryInterval", _localize["Retry interval (minutes)"].Value,
                    _currentCommandSetting.RetryInterval_M, value => _currentCommandSetting.RetryInterval_M = value, () => _currentCommandSetting.RetryInterval_M));
            }));

            formBuilder.AddContent(9, Fieldset(_localize["Led tracking"].Value, fields =>
            {
                fields.AddContent(0, NumberField("inputLEDTrackingDuration", _localize["Default duration (minutes)"].Value,
                    _currentCommandSetting.LEDTrackingDuration_M, value => _currentCommandSetting.LEDTrackingDuration_M = value, () => _currentCommandSetting.LEDTrackingDuration_M));
            }));
        }

        /// <summary>
        /// Static because it reads no component state; it wraps the given fields in a bordered
        /// fieldset whose legend is the given text.
        /// </summary>
        private static RenderFragment Fieldset(string legend, RenderFragment fields) => fieldsetBuilder =>
        {
            fieldsetBuilder.OpenElement(0, "fieldset");
            fieldsetBuilder.AddAttribute(1, "class", "form-group border p-3");
            fieldsetBuilder.OpenElement(2, "legend");
            fieldsetBuilder.AddAttribute(3, "class", "w-auto h3");
            fieldsetBuilder.AddContent(4, legend);
            fieldsetBuilder.CloseElement();
            fieldsetBuilder.AddContent(5, fields);
            fieldsetBuilder.CloseElement();
        };

        /// <summary>
        /// Builds a labelled InputNumber&lt;int&gt; using the three-part binding Value,
        /// ValueChanged and ValueExpression. The expression identifies the field within the
        /// EditContext, and the label's for attribute matches the input id.
        /// </summary>
        private RenderFragment NumberField(string inputId, string label, int value, Action<int> setValue, Expression<Func<int>> valueExpression) => fieldBuilder =>
        {
            fieldBuilder.OpenElement(0, "div");
            fieldBuilder.AddAttribute(1, "class", "form-group");
            fieldBuilder.OpenElement(2, "label");
            fieldBuilder.AddAttribute(3, "for", inputId);
            fieldBuilder.AddContent(4, label);
            fieldBuilder.CloseElement();
            fieldBuilder.OpenComponent<InputNumber<int>>(5);
            fieldBuilder.AddAttribute(6, "class", "form-control");
            fieldBuilder.AddAttribute(7, "id", inputId);
            // The min of 1 and max of 999 are plain HTML attributes on the input; nothing in this
            // component checks them on save.
            fieldBuilder.AddAttribute(8, "min", "1");
            fieldBuilder.AddAttribute(9, "max", "999");
            fieldBuilder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            fieldBuilder.AddAttribute(11, "Value", value);
            // Created with this as the receiver, so after setValue writes the DTO property the
            // component re-renders with the new value.
            fieldBuilder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            fieldBuilder.AddAttribute(13, "ValueExpression", valueExpression);
            fieldBuilder.CloseComponent();
            fieldBuilder.CloseElement();
        };

        #endregion
    }
}
