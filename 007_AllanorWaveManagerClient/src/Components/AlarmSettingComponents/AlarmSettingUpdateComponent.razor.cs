/*
 * Renders a modal form that edits one existing alarm setting. The alarm type and its target are
 * shown read-only, and only the duration and/or threshold fields that apply to that type can be
 * edited. The incoming parameter is assigned to a private working field once at initialization.
 * The hand-built render tree reads that field, and each number input writes back into it through a
 * callback. Saving clears the error list, re-runs the per-type range checks and stops if any error
 * was added. Otherwise it sends the update, shows a toast for the outcome and closes the modal
 * only on success.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents
{
    public class AlarmSettingUpdateComponent : WMComponentBase
    {
        /// <summary>
        /// Supplied by the Blazored modal host; OnSaveClicked closes the dialog through it after a
        /// successful update.
        /// </summary>
        [CascadingParameter] public BlazoredModalInstance _blazoredModalInstance { get; set; }

        /// <summary>
        /// Read only once, in OnInitializedAsync, so a later change to this parameter does not
        /// reach the working field.
        /// </summary>
        [Parameter] public AlarmSettingVM? AlarmSettingVM { get; set; }

        /// <summary>
        /// The localizer is typed on the creation component, so every string lookup here resolves
        /// against that component's resources.
        /// </summary>
        [Inject] IStringLocalizer<AlarmSettingCreationComponent> _localize { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private AlarmSettingService _alarmSettingService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Working model that the form reads and the inputs write into; while it is null,
        /// BuildRenderTree shows only a spinner.
        /// </summary>
        private AlarmSettingVM? _alarmSettingVM { get; set; }

        /// <summary>
        /// Filled by CheckValueValidity and rendered as a red list under the form fields; it is
        /// emptied at the start of each save attempt.
        /// </summary>
        private List<string> _alarmSettingErrors { get; set; } = [];

        protected override async Task OnInitializedAsync()
        {
            _alarmSettingVM = AlarmSettingVM;
        }

        private void OnAppliedToChanged(ChangeEventArgs eventArgs)
        {
            // The select's raw value is parsed as an integer and cast to the enum, so "2" becomes
            // the member with value 2; a non-numeric value makes Convert.ToInt32 throw.
            _alarmSettingVM!.AlarmAppliedTo = (EAlarmAppliedTo)Convert.ToInt32(eventArgs.Value!.ToString());

            // Both target ids are cleared, so an id picked for the previous target kind is not
            // kept for the new one.
            _alarmSettingVM.GroupId = null;
            _alarmSettingVM.ProductId = null;

            StateHasChanged();
        }

        /// <summary>
        /// Appends messages and never clears, so callers must clear the list first. Bounds are
        /// inclusive: with a delay range of 5 to 60, 4 adds a message and 5 passes. The fields are
        /// nullable, and a lifted comparison with null is false, so an empty field adds no error. A
        /// type with no case below is never checked.
        /// </summary>
        private void CheckValueValidity()
        {
            var alarmMinTriggeredDelay = _alarmSettingVM!.Type.GetMinTriggerDelay_M();
            var alarmMaxTriggeredDelay = _alarmSettingVM.Type.GetMaxTriggerDelay_M();
            var minThresholdValue = _alarmSettingVM.Type.GetMinTypedThresholdValue();
            var maxThresholdValue = _alarmSettingVM.Type.GetMaxTypedThresholdValue();

            switch (_alarmSettingVM.Type)
            {
                    // Signal alarms check both the trigger delay and the threshold against their
                    // ranges, so either or both messages can be added.
                    case Shared.Enums.EAlarmType.PMeasureAbove:
                    if (_alarmSettingVM.TriggeredIn_M < alarmMinTriggeredDelay || _alarmSettingVM.TriggeredIn_M > alarmMaxTriggeredDelay)
                        _alarmSettingErrors.Add(_localize[$"The time must be between {alarmMinTriggeredDelay} and {alarmMaxTriggeredDelay} minutes"]);
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                        _alarmSettingErrors.Add(_localize[$"The value of the signal must be between {minThresholdValue} and {maxThresholdValue} dB"]);
                    break;
                case Shared.Enums.EAlarmType.PMeasureBelow:
                    if (_alarmSettingVM.TriggeredIn_M < alarmMinTriggeredDelay || _alarmSettingVM.TriggeredIn_M > alarmMaxTriggeredDelay)
                        _alarmSettingErrors.Add(_localize[$"The time must be between {alarmMinTriggeredDelay} and {alarmMaxTriggeredDelay} minutes"]);
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                        _alarmSettingErrors.Add(_localize[$"The value of the signal must be between {minThresholdValue} and {maxThresholdValue} dB"]);
                    break;
                // Only the delay is checked here; any threshold value is ignored for this type.
                case Shared.Enums.EAlarmType.MonitorOffline:
                    if (_alarmSettingVM.TriggeredIn_M < alarmMinTriggeredDelay || _alarmSettingVM.TriggeredIn_M > alarmMaxTriggeredDelay)
                        _alarmSettingErrors.Add(_localize[$"The time must be between {alarmMinTriggeredDelay} and {alarmMaxTriggeredDelay} minutes"]);
                    break;
                // Only the lower bound is checked, so a value equal to the minimum passes and no
                // maximum applies.
                case Shared.Enums.EAlarmType.SubscriptionExpiration:
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue)
                        _alarmSettingErrors.Add(_localize[$"The value of the license duration threshold must be greater than {minThresholdValue} month(s)"]);
                    break;
                case Shared.Enums.EAlarmType.SubscriptionProductExpiration:
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue)
                        _alarmSettingErrors.Add(_localize[$"The value of the product license expiration must be greater than {minThresholdValue} day(s)"]);
                    break;
                // The storage threshold is checked against both bounds.
                case Shared.Enums.EAlarmType.MonitorMissesInformation:
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                        _alarmSettingErrors.Add(_localize[$"The value of the available storage space must be between {minThresholdValue} and {maxThresholdValue} %"]);
                    break;
            }
        }

        private void CheckAlarmSettingValidity()
        {
            // Clearing first keeps messages from an earlier attempt from piling up with the new
            // ones.
            _alarmSettingErrors.Clear();
            CheckValueValidity();

            // Forces a re-render so the error list appears even when the save then returns early.
            StateHasChanged();
        }

        /// <summary>
        /// Runs from the Save button. Validation failures stop it before any request is sent.
        /// </summary>
        private async void OnSaveClicked()
        {
            CheckAlarmSettingValidity();
            if (_alarmSettingErrors.Any())
                return;

            // Sends the working model, not the parameter. A null reply is reported as no response
            // from the server.
            UpdateOperationResponseDTO? updateOperationResponseDTO = await _alarmSettingService.UpdateItemAPI(_alarmSettingVM!);
            if (updateOperationResponseDTO is not null)
            {
                if (updateOperationResponseDTO.IsUpdated)
                {
                    // Points the parameter property at the working model after the server confirms
                    // the update.
                    this.AlarmSettingVM = _alarmSettingVM;
                    _toastService.ShowSuccess(_localize["The selected alarm setting is updated."]);
                    // The modal closes only on success; on an error toast it stays open with the
                    // user's values, so they can retry.
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                    _toastService.ShowError(_localize["An error has occured, error " + updateOperationResponseDTO.ErrorMessage]);
            }
            else
                _toastService.ShowError(_localize["No response from server"]);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A separate set of sequence numbers (0 to 2) is used for the spinner, so it never
            // collides with the form frames (10 onward).
            if (_alarmSettingVM is null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex justify-content-center p-4");
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card shadow-sm p-4");
            builder.AddAttribute(12, "style", "min-width:500px;");

            builder.OpenComponent<EditForm>(13);
            builder.AddComponentParameter(14, "Model", _alarmSettingVM);
            // The EditContext argument is ignored and the method group is returned as a plain
            // RenderFragment. EditForm still cascades its EditContext, which the InputNumber
            // components need.
            builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            // The Save button sits outside the EditForm and uses a plain onclick, so no form
            // submit or built-in validation runs; only the custom list applies.
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "d-flex justify-content-around mt-4");
            builder.OpenElement(19, "button");
            // Created with this component as receiver, so Blazor re-renders it after the handler
            // returns control.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnSaveClicked)));
            builder.AddAttribute(21, "class", "btn btn-primary");
            builder.AddContent(22, _localize["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each field gets its own fixed sequence number, and the helpers wrap their output in
        /// regions. This keeps the sequences distinct between alarm types while letting each helper
        /// count from zero internally.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            var type = _alarmSettingVM!.Type;

            AddDisabledSelect(builder, 0, _localize["Type"].Value, _localize[EnumExtensions.GetDescription(type)].Value);
            AddDisabledSelect(builder, 1, _localize["Applied to"].Value, _localize[EnumExtensions.GetDescription(_alarmSettingVM.AlarmAppliedTo)].Value);

            // A target field appears only for zone/group or product targets; any other target kind
            // shows just the two disabled selects.
            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.ZoneGroup)
                AddDisabledInput(builder, 2, _localize["Zone/group name"].Value, _alarmSettingVM.FormattedAppliedTo);

            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.Product)
                AddDisabledInput(builder, 3, _localize["Product Id"].Value, _alarmSettingVM.FormattedAppliedTo);

            // These ranges only set the min and max attributes of the inputs. The save-time checks
            // fetch their ranges separately, through the type's extension methods.
            int minTriggerDelay = AlarmSettingTools.GetMinTriggerDelay_M(type);
            int maxTriggerDelay = AlarmSettingTools.GetMaxTriggerDelay_M(type);
            int minThreshold = AlarmSettingTools.GetMinTypedThresholdValue(type);
            int maxThreshold = AlarmSettingTools.GetMaxTypedThresholdValue(type);

            // A type not matched here renders no editable field at all.
            switch (type)
            {
                case Shared.Enums.EAlarmType.MonitorOffline:
                    AddDurationInput(builder, 4, minTriggerDelay, maxTriggerDelay);
                    break;
                case Shared.Enums.EAlarmType.PMeasureAbove:
                    AddThresholdInput(builder, 5, _localize["High threshold exceeded"].Value, minThreshold, maxThreshold, null, "dBm");
                    AddDurationInput(builder, 6, minTriggerDelay, maxTriggerDelay);
                    break;
                case Shared.Enums.EAlarmType.PMeasureBelow:
                    AddThresholdInput(builder, 7, _localize["Low threshold exceeded"].Value, minThreshold, maxThreshold, null, "dBm");
                    AddDurationInput(builder, 8, minTriggerDelay, maxTriggerDelay);
                    break;
                case Shared.Enums.EAlarmType.SubscriptionExpiration:
                    AddThresholdInput(builder, 9, _localize["Low license duration"].Value, minThreshold, maxThreshold,
                        _localize["Enter the duration in months at which the alarm should trigger"].Value, _localize["month(s)"].Value);
                    break;
                case Shared.Enums.EAlarmType.SubscriptionProductExpiration:
                    AddThresholdInput(builder, 10, _localize["Product license expiration"].Value, minThreshold, maxThreshold,
                        _localize["Enter the number of days before expiration to trigger the alarm"].Value, _localize["day(s)"].Value);
                    break;
                case Shared.Enums.EAlarmType.MonitorMissesInformation:
                    AddThresholdInput(builder, 11, _localize["Available storage drops below"].Value, minThreshold, maxThreshold, null, "%");
                    break;
            }

            // Every list item reuses sequences 24 and 25, which is the expected pattern for frames
            // emitted in a loop.
            if (_alarmSettingErrors.Any())
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "alert alert-danger mt-3 mb-0");
                builder.OpenElement(22, "ul");
                builder.AddAttribute(23, "class", "mb-0 ps-3");
                foreach (string error in _alarmSettingErrors)
                {
                    builder.OpenElement(24, "li");
                    builder.AddContent(25, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Shows a fixed value as a disabled select holding one preselected option. It looks like
        /// the creation form but cannot be changed.
        /// </summary>
        private static void AddDisabledSelect(RenderTreeBuilder builder, int sequence, string label, string selectedText)
        {
            // The region gives the caller's sequence number a scope, so the numbering inside can
            // restart at 0 without clashing with sibling helpers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "class", "form-select");
            builder.AddAttribute(7, "disabled");
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "selected");
            builder.AddContent(10, selectedText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows a read-only text value, such as the formatted group or product target, in a
        /// disabled input.
        /// </summary>
        private static void AddDisabledInput(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "value", value);
            builder.AddAttribute(8, "disabled");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Binds the trigger delay in minutes through the shared number-input builder.
        /// </summary>
        private void AddDurationInput(RenderTreeBuilder builder, int sequence, int min, int max)
        {
            AddNumberInput(builder, sequence, _localize["Duration"].Value, min, max, null,
                _alarmSettingVM!.TriggeredIn_M,
                value => _alarmSettingVM!.TriggeredIn_M = value,
                () => _alarmSettingVM!.TriggeredIn_M,
                _localize["minute(s)"].Value);
        }

        /// <summary>
        /// Binds the threshold value. The unit text and the optional placeholder come from the
        /// caller for each alarm type.
        /// </summary>
        private void AddThresholdInput(RenderTreeBuilder builder, int sequence, string label, int min, int max, string? placeholder, string unit)
        {
            AddNumberInput(builder, sequence, label, min, max, placeholder,
                _alarmSettingVM!.ThresholdValue,
                value => _alarmSettingVM!.ThresholdValue = value,
                () => _alarmSettingVM!.ThresholdValue,
                unit);
        }

        private void AddNumberInput(RenderTreeBuilder builder, int sequence, string label, int min, int max, string? placeholder,
            int? value, Action<int?> setValue, Expression<Func<int?>> valueExpression, string unit)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "input-group");

            builder.OpenComponent<InputNumber<int?>>(7);
            builder.AddAttribute(8, "class", "form-control");
            // Min and max are passed as boxed extra attributes and reach the HTML input only as
            // browser hints. The real range enforcement is CheckValueValidity at save time.
            builder.AddAttribute(9, "min", (object)min);
            builder.AddAttribute(10, "max", (object)max);
            // The placeholder attribute is only emitted when a text is given; the signal and
            // storage fields pass null.
            if (placeholder is not null)
                builder.AddAttribute(11, "placeholder", placeholder);
            builder.AddAttribute(12, "Value", value);
            // The setter writes straight into the working model, and the callback's receiver
            // re-renders this component after each edit.
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
            builder.AddAttribute(14, "ValueExpression", valueExpression);
            builder.CloseComponent();

            // The unit label sits in the same input group, directly to the right of the number
            // box.
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "input-group-text");
            builder.AddContent(17, unit);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
