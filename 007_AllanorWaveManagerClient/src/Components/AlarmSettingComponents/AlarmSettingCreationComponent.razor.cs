/*
 * Blazor modal form that builds a new alarm setting and submits it to the server. On
 * initialization it loads all groups and the products licensed for the G162BatteryDeviceMonitoring
 * feature, then creates a view model with type-specific defaults. Until that view model exists,
 * the render tree shows only a spinner. The select and number inputs write straight into the
 * shared view model. A create click runs the validators, which fill a shared error list that the
 * form displays, then posts the converted DTO and closes the modal on success, while two pushed
 * signals reload the group or product lists so the dropdowns and existence checks follow
 * server-side changes.
 */
using Allanor.WaveManager.Client.Components.AlarmSettingComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using static Allanor.WaveManager.Shared.SignalR.WebAssemblySignals.GroupProductAssociationUpdatedWebAssemblySignal;
using static Allanor.WaveManager.Shared.SignalR.WebAssemblySignals.ProductUpdatedWebAssemblySignal;

namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents
{
    /// <summary>
    /// Rendering is written directly against RenderTreeBuilder in BuildRenderTree, so each element
    /// and attribute carries an explicit sequence number that Blazor's diff uses to match frames
    /// between renders. Each of the two Handle overloads below reloads one list and re-renders.
    /// </summary>
    public class AlarmSettingCreationComponent : WMComponentBase, IListener<GroupProductAssociationUpdatedWebAssemblySignal>, IListener<ProductUpdatedWebAssemblySignal>
    {
        #region Properties
        /// <summary>
        /// Filled by RefreshGroups and read by both the zone/group dropdown and
        /// ChecGroupApplicationValidity, so a group removed on the server drops out of both after
        /// the next refresh.
        /// </summary>
        private List<GroupDTO> _currentGroupDTOs;
        /// <summary>
        /// Holds only the products RefreshProducts fetched for one licensed feature; the product
        /// dropdown and CheckProductApplicationValidity see nothing else.
        /// </summary>
        private List<ProductDTO> _currentProductDTOs;
        /// <summary>
        /// Stays null until OnInitializedAsync has loaded both lists; BuildRenderTree tests it to
        /// choose between the form and the spinner, so the form never reads lists that are not
        /// loaded yet.
        /// </summary>
        private ViewModels.AlarmSettingVM _alarmSettingVM;
        /// <summary>
        /// Initialized at construction because BuildFormContent calls Any on it in every render,
        /// before any validation has run; CheckAlarmSettingValidity clears and refills it on each
        /// create click.
        /// </summary>
        private List<string> _alarmSettingErrors = new List<string>();

        /// <summary>
        /// Supplied by the enclosing Blazored modal; OnCreateClicked closes it after a successful
        /// creation, so the component must be shown inside such a modal.
        /// </summary>
        [CascadingParameter]
        public BlazoredModalInstance _blazoredModalInstance { get; set; }

        [Inject]
        private IStringLocalizer<AlarmSettingCreationComponent> _localize { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        /// <summary>
        /// Posts the finished setting; the group and product services below only feed the dropdown
        /// lists.
        /// </summary>
        [Inject]
        private AlarmSettingService _alarmSettingService { get; set; }

        [Inject]
        private GroupService _groupService { get; set; }

        [Inject]
        private ProductService _productService { get; set; }
        #endregion

        #region OnInitializedAsync
        protected override async Task OnInitializedAsync()
        {
            // Both lists are awaited before the view model is assigned, so the first render that
            // shows the form already has its options.
            await RefreshGroups();
            await RefreshProducts();

            // The view model wraps an empty DTO. The type is set first because the threshold and
            // delay defaults below are looked up by type; OnAlarmTypeChanged resets the same pair
            // the same way.
            _alarmSettingVM = new ViewModels.AlarmSettingVM(new AlarmSettingDTO());
            _alarmSettingVM.Type = EAlarmType.E100PercentDatalogPlaybackStatus;
            _alarmSettingVM.IsEnabled = true;
            _alarmSettingVM.ThresholdValue = AlarmSettingTools.GetDefaultTypedThresholdValue(_alarmSettingVM.Type);
            _alarmSettingVM.TriggeredIn_M = AlarmSettingTools.GetDefaultTriggerDelay_M(_alarmSettingVM.Type);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Refresh the group list
        /// </summary>
        private async Task RefreshGroups()
        {
            GroupDTO[] tempGroupDTOs = await _groupService.GetAllItemsAsync();
            // Replaces the previous list wholesale; a group deleted on the server is gone from the
            // dropdown and fails the existence check after this call.
            _currentGroupDTOs = tempGroupDTOs.ToList();
        }

        /// <summary>
        /// Refresh the product list
        /// </summary>
        private async Task RefreshProducts()
        {
            // Only products licensed for G162BatteryDeviceMonitoring are fetched, so no other
            // product can be picked from the dropdown.
            _currentProductDTOs = (await _productService.GetAllLicensedProductsAsync(ELicensedFeature.G162BatteryDeviceMonitoring)).ToList();
        }

        private List<EAlarmType> GetVersionedAlarmTypes()
        {
            // Every EAlarmType member is listed, ordered by value, then two are removed so they
            // don't appear in the Type dropdown; any new enum member shows up automatically.
            List<EAlarmType> alarmTypes = Enum.GetValues(typeof(EAlarmType)).Cast<EAlarmType>().ToList();

            alarmTypes.Remove(EAlarmType.HighLicenseDuration);
            alarmTypes.Remove(EAlarmType.ProductLicenseExpiration);

            return alarmTypes;
        }

        /// <summary>
        /// Is triggered when the user selects a new application for the current alarm setting
        /// </summary>
        private void OnAppliedToChanged(ChangeEventArgs eventArgs)
        {
            // The select posts its option value as a string, e.g. "2", which is parsed to 2 and
            // cast to the enum. Both ids are cleared because an id chosen under the previous
            // target no longer applies, and the checks would otherwise judge a stale id.
            _alarmSettingVM.AlarmAppliedTo = (EAlarmAppliedTo)(Convert.ToInt32(eventArgs.Value.ToString()));
            _alarmSettingVM.GroupId = null;
            _alarmSettingVM.ProductId = null;
            // Re-renders so the zone/group or product dropdown below matches the new target.
            StateHasChanged();
        }
        
        /// <summary>
        /// Is triggered when the user selects a new alarm type for the current alarm setting
        /// </summary>
        private void OnAlarmTypeChanged(ChangeEventArgs eventArgs)
        {
            // Changing the type resets the threshold and trigger delay to that type's defaults, so
            // values typed for the previous type, which may use other units or ranges, don't carry
            // over.
            _alarmSettingVM.Type = (EAlarmType)(Convert.ToInt32(eventArgs.Value.ToString()));
            _alarmSettingVM.ThresholdValue = AlarmSettingTools.GetDefaultTypedThresholdValue(_alarmSettingVM.Type);
            _alarmSettingVM.TriggeredIn_M = AlarmSettingTools.GetDefaultTriggerDelay_M(_alarmSettingVM.Type);

            // This type is forced to apply to all. BuildFormContent renders a disabled
            // single-option select for it, and clearing the ids here keeps earlier selections out
            // of the saved setting.
            if(_alarmSettingVM.Type == EAlarmType.HighLicenseDuration)
            {
                _alarmSettingVM.AlarmAppliedTo = EAlarmAppliedTo.All;
                _alarmSettingVM.ProductId = null;
                _alarmSettingVM.GroupId = null;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Check the validity if the group assicoatiate with the alarm
        /// </summary>
        private void ChecGroupApplicationValidity()
        {
            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.ZoneGroup)
            {
                // A missing selection reports one error and returns, so the "no longer exists"
                // message is not also added for the same null id.
                if (_alarmSettingVM.GroupId == null)
                {
                    _alarmSettingErrors.Add(_localize["A zone/group must be selected"]);
                    return;
                }

                // Checked against the cached list, which the group signal handler keeps current; a
                // group deleted while the form is open is caught here before posting.
                if (!_currentGroupDTOs.Any(grp => grp.Id == _alarmSettingVM.GroupId))
                {
                    _alarmSettingErrors.Add(_localize["The selected zone/group no longer exists"]);
                }
            }
        }

        /// <summary>
        /// Check the validity if the product associate with the alarm
        /// </summary>
        private void CheckProductApplicationValidity()
        {
            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.Product)
            {
                // Product ids are strings, hence IsNullOrEmpty where the group check compares with
                // null.
                if (string.IsNullOrEmpty(_alarmSettingVM.ProductId))
                {
                    _alarmSettingErrors.Add(_localize["A product must be selected"]);
                    return;
                }

                // Same existence test as for groups, against the licensed product list that the
                // product signal handler refreshes.
                if (!_currentProductDTOs.Any(prd => prd.Id == _alarmSettingVM.ProductId))
                {
                    _alarmSettingErrors.Add(_localize["The selected product no longer exists"]);
                }
            }
        }

        /// <summary>
        /// Check the value validity for the current alarm type
        /// </summary>
        private void CheckValueValidity()
        {
            // Bounds are looked up once for the current type, and the switch decides which ones
            // that type uses. Comparisons on int? are lifted: if the value or a bound is null,
            // each comparison is false and no error is added. With bounds of 1 and 60 minutes, for
            // example, a delay of 0 gives 0 < 1 and adds the time error, while 60 passes.
            int? minTriggerDelay_M = AlarmSettingTools.GetMinTriggerDelay_M(_alarmSettingVM.Type);
            int? maxTriggerDelay_M = AlarmSettingTools.GetMaxTriggerDelay_M(_alarmSettingVM.Type);
            int minThresholdValue = AlarmSettingTools.GetMinTypedThresholdValue(_alarmSettingVM.Type);
            int maxThresholdValue = AlarmSettingTools.GetMaxTypedThresholdValue(_alarmSettingVM.Type);

            switch (_alarmSettingVM.Type)
            {
                case EAlarmType.E100PercentDatalogPlaybackStatus:
                    if (_alarmSettingVM.TriggeredIn_M < minTriggerDelay_M || _alarmSettingVM.TriggeredIn_M > maxTriggerDelay_M)
                    {
                        // The formatted message, with the numbers already filled in, is itself the
                        // localizer key; where no resource matches, the localizer returns that
                        // text unchanged.
                        _alarmSettingErrors.Add(_localize[$"The time must be between {minTriggerDelay_M} and {maxTriggerDelay_M} minutes"]);
                    }
                    break;

                case EAlarmType.HighThreshold:
                    if (_alarmSettingVM.TriggeredIn_M < minTriggerDelay_M || _alarmSettingVM.TriggeredIn_M > maxTriggerDelay_M)
                    {
                        _alarmSettingErrors.Add(_localize[$"The time must be between {minTriggerDelay_M} and {maxTriggerDelay_M} minutes"]);
                    }

                    // Threshold types check both the delay and the value, so one click can add two
                    // errors.
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                    {
                        _alarmSettingErrors.Add(_localize[$"The value of the signal must be between {minThresholdValue} and {maxThresholdValue} dB"]);
                    }
                    break;

                case EAlarmType.LowThreshold:

                    if (_alarmSettingVM.TriggeredIn_M < minTriggerDelay_M || _alarmSettingVM.TriggeredIn_M > maxTriggerDelay_M)
                    {
                        _alarmSettingErrors.Add(_localize[$"The time must be between {minTriggerDelay_M} and {maxTriggerDelay_M} minutes"]);
                    }

                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                    {
                        _alarmSettingErrors.Add(_localize[$"The value of the signal must be between {minThresholdValue} and {maxThresholdValue} dB"]);
                    }
                    break;

                case EAlarmType.HighLicenseDuration:
                    // Only the lower bound is checked for the two license types; the max bound
                    // fetched above is not used by them.
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue)
                    {
                        _alarmSettingErrors.Add(_localize[$"The value of the low license duration must be greater than {minThresholdValue} day(s)"]);
                    }
                    break;

                case EAlarmType.ProductLicenseExpiration:
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue)
                    {
                        _alarmSettingErrors.Add(_localize[$"The value of the product license expiration must be greater than {minThresholdValue} day(s)"]);
                    }
                    break;

                case EAlarmType.HealthStorageDrop:
                    // Storage alarms are checked on value only, matching the form, which gives
                    // this type no trigger delay field.
                    if (_alarmSettingVM.ThresholdValue < minThresholdValue || _alarmSettingVM.ThresholdValue > maxThresholdValue)
                    {
                        _alarmSettingErrors.Add(_localize[$"The value of the available storage space must be between {minThresholdValue} and {maxThresholdValue} %"]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Check the alarm setting validity
        /// </summary>
        private void CheckAlarmSettingValidity()
        {
            // Cleared first so errors from an earlier click vanish once the user has corrected
            // them. The three checks then append in a fixed order: group, product, value.
            _alarmSettingErrors.Clear();

            ChecGroupApplicationValidity();

            CheckProductApplicationValidity();

            CheckValueValidity();

            // Re-renders so the new error list, or its disappearance, shows even when
            // OnCreateClicked returns early.
            StateHasChanged();
        }

        /// <summary>
        /// Is triggered when the user clicks on the create button
        /// </summary>
        private async void OnCreateClicked()
        {
            // Validation runs synchronously before any await, so the error list is complete when
            // it is tested.
            CheckAlarmSettingValidity();

            if(_alarmSettingErrors.Any())
            {
                return;
            }

            // The view model is converted to an AlarmSettingDTO for the request. The result tells
            // a missing response (null) apart from a server refusal (IsCreated false).
            CreateOperationResponseDTO createOperationResponseDTO = await _alarmSettingService.CreateItemAPI((AlarmSettingDTO)_alarmSettingVM);

            if (createOperationResponseDTO != null)
            {
                if (createOperationResponseDTO.IsCreated)
                {
                    _toastService.ShowSuccess(_localize["A new alarm setting has been created."]);
                    // The modal closes only on success; on both error paths it stays open with the
                    // user's entries, so they can retry.
                    await _blazoredModalInstance.CloseAsync();
                }
                else
                {
                    // The server message is appended before the lookup, so the whole string is the
                    // localizer key.
                    _toastService.ShowError(_localize["An error has occured, error : " + createOperationResponseDTO.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }

        /// <summary>
        /// The dependecy injector for the Javascript runtime
        /// </summary>
        [Inject] IJSRuntime JSRuntime { get; set; }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_alarmSettingVM != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card shadow-sm p-4");
                builder.AddAttribute(2, "style", "min-width:500px;");
                builder.OpenElement(3, "h5");
                builder.AddAttribute(4, "class", "mb-4");
                builder.AddContent(5, _localize["Create Alarm"]);
                builder.CloseElement();

                builder.OpenComponent<EditForm>(7);
                builder.AddAttribute(8, "Model", _alarmSettingVM);
                // The EditForm's EditContext argument is ignored; each render of the form body
                // calls BuildFormContent with the form's own builder, whose sequence numbers start
                // at 10, after those used here.
                builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // This branch uses 242 onward, above every number in the form branch, so the two
                // alternatives never share a sequence number.
                builder.OpenElement(242, "div");
                builder.AddAttribute(243, "class", "d-flex justify-content-center p-4");
                builder.OpenComponent<SpinnerComponent>(244);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Build the content of the alarm setting form
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "mb-3");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "form-label");
            builder.AddContent(14, _localize["Type"]);
            builder.CloseElement();
            builder.OpenElement(16, "select");
            // The Type select is not two-way bound: OnAlarmTypeChanged stores the type and resets
            // the dependent values, while each option's selected flag marks the current type.
            builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAlarmTypeChanged));
            builder.AddAttribute(18, "id", "inputType");
            builder.AddAttribute(19, "class", "form-select");
            foreach (EAlarmType alarmType in GetVersionedAlarmTypes())
            {
                builder.OpenElement(20, "option");
                builder.AddAttribute(21, "value", (int)alarmType);
                // A true value renders the selected attribute and false omits it, so only the
                // option matching the current type is preselected.
                builder.AddAttribute(22, "selected", _alarmSettingVM.Type == alarmType);
                builder.AddContent(23, _localize[EnumExtensions.GetDescription(alarmType)]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "mb-3");
            builder.OpenElement(27, "label");
            builder.AddAttribute(28, "class", "form-label");
            builder.AddContent(29, _localize["Applied to"]);
            builder.CloseElement();
            // License duration alarms cannot change their target, so a disabled select shows only
            // the All choice and has no change handler.
            if (_alarmSettingVM.Type != EAlarmType.HighLicenseDuration)
            {
                builder.OpenElement(30, "select");
                builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAppliedToChanged));
                builder.AddAttribute(32, "id", "inputAppliedTo");
                builder.AddAttribute(33, "class", "form-select");
                foreach (EAlarmAppliedTo appliedTo in Enum.GetValues(typeof(EAlarmAppliedTo)))
                {
                    builder.OpenElement(34, "option");
                    builder.AddAttribute(35, "value", (int)appliedTo);
                    builder.AddAttribute(36, "selected", _alarmSettingVM.AlarmAppliedTo == appliedTo);
                    builder.AddContent(37, _localize[EnumExtensions.GetDescription(appliedTo)]);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "select");
                builder.AddAttribute(39, "id", "inputAppliedTo");
                builder.AddAttribute(40, "class", "form-select");
                builder.AddAttribute(41, "disabled");
                builder.OpenElement(42, "option");
                builder.AddAttribute(43, "value", 0);
                builder.AddContent(44, _localize[EnumExtensions.GetDescription(EAlarmAppliedTo.All)]);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Only the dropdown matching the current target is rendered, so at most one of the
            // zone/group and product blocks appears.
            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.ZoneGroup)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "mb-3");
                builder.OpenElement(47, "label");
                builder.AddAttribute(48, "class", "form-label");
                builder.AddContent(49, _localize["Zone/group name"]);
                builder.CloseElement();
                builder.OpenElement(51, "select");
                builder.AddAttribute(52, "id", "inputZoneGroup");
                builder.AddAttribute(53, "class", "form-select");
                builder.AddAttribute(54, "value", BindConverter.FormatValue(_alarmSettingVM.GroupId));
                // CreateBinder parses the chosen option string into int? and stores it in GroupId.
                // SetUpdatesAttributeName tells the renderer that this handler updates the value
                // attribute, so the diff keeps the DOM value in step with GroupId.
                builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => _alarmSettingVM.GroupId = value, _alarmSettingVM.GroupId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(56, "option");
                builder.AddAttribute(57, "value", "null");
                builder.AddContent(58, _localize["--Please choose a zone/group--"]);
                builder.CloseElement();
                foreach (GroupDTO group in _currentGroupDTOs)
                {
                    builder.OpenElement(59, "option");
                    builder.AddAttribute(60, "value", group.Id);
                    builder.AddAttribute(61, "selected", _alarmSettingVM.GroupId == group.Id);
                    builder.AddContent(62, group.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_alarmSettingVM.AlarmAppliedTo == EAlarmAppliedTo.Product)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "mb-3");
                builder.OpenElement(65, "label");
                builder.AddAttribute(66, "class", "form-label");
                builder.AddContent(67, _localize["Product"]);
                builder.CloseElement();
                builder.OpenElement(69, "select");
                builder.AddAttribute(70, "id", "inputProduct");
                builder.AddAttribute(71, "class", "form-select");
                builder.AddAttribute(72, "value", BindConverter.FormatValue(_alarmSettingVM.ProductId));
                // Same binding pattern as the group select, with the id kept as a string.
                builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _alarmSettingVM.ProductId = value, _alarmSettingVM.ProductId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(74, "option");
                builder.AddAttribute(75, "value", "null");
                builder.AddContent(76, _localize["--Please choose a product--"]);
                builder.CloseElement();
                foreach (ProductDTO product in _currentProductDTOs)
                {
                    builder.OpenElement(77, "option");
                    builder.AddAttribute(78, "value", product.Id);
                    builder.AddAttribute(79, "selected", _alarmSettingVM.ProductId == product.Id);
                    // Option text is the default IP address, two spaces and a dash, then the
                    // hostname. It reads CurrentStatus, so each listed product needs a status
                    // object.
                    builder.AddContent(80, product.CurrentStatus.DefaultIPAddress);
                    builder.AddContent(81, "  - ");
                    builder.AddContent(82, product.Hostname);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Each type adds its own fields. Base sequence numbers are spaced so AddNumberField's
            // 17 offsets (base to base+16) never overlap: 83 to 99, 102 to 118, 119 to 135, and so
            // on up to 212 to 228, just below the error block at 229.
            switch (_alarmSettingVM.Type)
            {
                case EAlarmType.E100PercentDatalogPlaybackStatus:
                    AddTriggerDelayField(builder, 83);
                    break;

                case EAlarmType.HighThreshold:
                    AddThresholdField(builder, 102, _localize["High threshold exceeded"], "dBm");
                    AddTriggerDelayField(builder, 119);
                    break;

                case EAlarmType.LowThreshold:
                    AddThresholdField(builder, 138, _localize["Low threshold exceeded"], "dBm");
                    AddTriggerDelayField(builder, 155);
                    break;

                case EAlarmType.HighLicenseDuration:
                    AddThresholdField(builder, 174, _localize["Low license duration"], _localize["month(s)"]);
                    break;

                case EAlarmType.ProductLicenseExpiration:
                    AddThresholdField(builder, 193, _localize["Product license expiration"], _localize["day(s)"]);
                    break;

                case EAlarmType.HealthStorageDrop:
                    AddThresholdField(builder, 212, _localize["Available storage drops below"], "%");
                    break;
            }

            // Errors render only after a create click has filled the list, and they stay visible
            // until the next click clears and rebuilds it.
            if (_alarmSettingErrors.Any())
            {
                builder.OpenElement(229, "div");
                builder.AddAttribute(230, "class", "alert alert-danger mt-3");
                builder.OpenElement(231, "ul");
                builder.AddAttribute(232, "class", "mb-0");
                foreach (string error in _alarmSettingErrors)
                {
                    builder.OpenElement(233, "li");
                    builder.AddContent(234, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(235, "div");
            builder.OpenElement(236, "div");
            builder.AddAttribute(237, "class", "d-flex justify-content-around mt-4");
            builder.OpenElement(238, "button");
            // Bound through the Action overload, so the renderer re-renders when OnCreateClicked
            // reaches its first await, not when the request finishes.
            builder.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateClicked));
            builder.AddAttribute(240, "class", "btn btn-primary");
            builder.AddContent(241, _localize["Create"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Add the field editing the trigger delay of the current alarm setting
        /// </summary>
        private void AddTriggerDelayField(RenderTreeBuilder builder, int sequence)
        {
            // The type's trigger delay bounds become the input's min and max attributes, and
            // ValueChanged writes back into TriggeredIn_M.
            AddNumberField(builder, sequence, _localize["Duration"],
                AlarmSettingTools.GetMinTriggerDelay_M(_alarmSettingVM.Type),
                AlarmSettingTools.GetMaxTriggerDelay_M(_alarmSettingVM.Type),
                _alarmSettingVM.TriggeredIn_M,
                value => _alarmSettingVM.TriggeredIn_M = value,
                () => _alarmSettingVM.TriggeredIn_M,
                _localize["minute(s)"]);
        }

        /// <summary>
        /// Add the field editing the threshold value of the current alarm setting
        /// </summary>
        private void AddThresholdField(RenderTreeBuilder builder, int sequence, string label, string unit)
        {
            // Same as the delay field but bound to ThresholdValue; the label and unit vary by type
            // and come from the switch in BuildFormContent.
            AddNumberField(builder, sequence, label,
                AlarmSettingTools.GetMinTypedThresholdValue(_alarmSettingVM.Type),
                AlarmSettingTools.GetMaxTypedThresholdValue(_alarmSettingVM.Type),
                _alarmSettingVM.ThresholdValue,
                value => _alarmSettingVM.ThresholdValue = value,
                () => _alarmSettingVM.ThresholdValue,
                unit);
        }

        /// <summary>
        /// Add a labelled numeric input followed by its unit
        /// </summary>
        private void AddNumberField(RenderTreeBuilder builder, int sequence, string label, int min, int max, int? value, Action<int?> setValue, Expression<Func<int?>> valueExpression, string unit)
        {
            // Uses seventeen consecutive sequence numbers from the base, so callers must leave at
            // least 17 between bases.
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "mb-3");
            builder.OpenElement(sequence + 2, "label");
            builder.AddAttribute(sequence + 3, "class", "form-label");
            builder.AddContent(sequence + 4, label);
            builder.CloseElement();
            builder.OpenElement(sequence + 5, "div");
            builder.AddAttribute(sequence + 6, "class", "input-group");
            builder.OpenComponent<InputNumber<int?>>(sequence + 7);
            builder.AddAttribute(sequence + 8, "class", "form-control");
            // min and max are plain HTML attributes passed to the input. Typed values can still
            // fall outside them, which is why CheckValueValidity repeats the range checks on
            // create.
            builder.AddAttribute(sequence + 9, "min", min);
            builder.AddAttribute(sequence + 10, "max", max);
            builder.AddAttribute(sequence + 11, "Value", value);
            // Value, ValueChanged and ValueExpression together make up InputNumber's two-way
            // binding; ValueExpression names the bound property for the EditForm's EditContext.
            builder.AddAttribute(sequence + 12, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
            builder.AddAttribute(sequence + 13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenElement(sequence + 14, "span");
            builder.AddAttribute(sequence + 15, "class", "input-group-text");
            builder.AddContent(sequence + 16, unit);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region Interface implementation
        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            // This handler is not an EventCallback, so no automatic re-render follows;
            // StateHasChanged is called after the reload to redraw the zone/group options.
            await RefreshGroups();
            StateHasChanged();
        }

        public async void Handle(ProductUpdatedWebAssemblySignal obj)
        {
            // Same pattern for products. A product that disappears from the licensed list drops
            // out of the dropdown and fails the existence check on the next create click.
            await RefreshProducts();
            StateHasChanged();
        }
        #endregion
    }
}
