/*
 * Builds, in C# rather than markup, a Blazor form that sends new syslog collection settings to the
 * products ticked in a table. OnInitializedAsync creates the view model and an EditContext over
 * it, and until that context exists the render shows only a spinner. The form has three selectable
 * fields (state, duration, minimum severity level), a scheduling component that stores a predicted
 * time, and the product table. After each edit, the three Handle...Changes methods keep the
 * fields' selection flags tied together. SendUpdateRequests packs the selected product ids, the
 * UTC time and the view model data into one API call and passes the reply to
 * HandleCreationResponses.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class SyslogCollectionUpdateComponent : BaseUpdateComponent
    {
        [Inject]
        private HighVolumeDataCollectionUpdateService _highVolumeDataCollectionUpdateService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Created in OnInitializedAsync and read by every handler and render helper, so it must
        /// exist before the form renders.
        /// </summary>
        private SyslogCollectionUpdateVM _syslogCollectionUpdateVM;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            //Init viewModel
            _syslogCollectionUpdateVM = new(_localize);
            // Marks the collection data as syslogs before any field is edited, because the same
            // high-volume collection service carries this request.
            _syslogCollectionUpdateVM.Data.DataType = EHighVolumeDataType.Syslogs;

            //Init editContext for forms
            _editContext = new EditContext(_syslogCollectionUpdateVM);
        }

        /// <summary>
        /// Submit all updates to API.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // Products are filtered by IsSelected only at send time, so unticked rows are left
            // out; with no row ticked, an empty id array is sent. A null PredictedDateTime stays
            // null through ?., and any other value is converted with DateTime.ToUniversalTime,
            // which treats an Unspecified kind as local time.
            var result = await _highVolumeDataCollectionUpdateService.CreateHighVolumeDataCollectionUpdatesAPI(new()
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _syslogCollectionUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Data = _syslogCollectionUpdateVM.Data.GetUpdateRequestDTO()
            });
            
            // The API result goes to the shared response handling, which is outside this class.
            HandleCreationResponses(result);
        }

        /// <summary>
        /// Duration selection follows state selection, but only while collection is enabled.
        /// Example: state ticked and IsCollectionEnabled true gives duration ticked. Example: state
        /// ticked but collection disabled gives duration unticked, and severity is cleared as well.
        /// </summary>
        private void HandleSyslogCollectionStateChanges()
        {
            _syslogCollectionUpdateVM.Data.IsDurationFieldSelected = _syslogCollectionUpdateVM.Data.IsStateFieldSelected && _syslogCollectionUpdateVM.Data.IsCollectionEnabled;
            if (!_syslogCollectionUpdateVM.Data.IsStateFieldSelected || !_syslogCollectionUpdateVM.Data.IsCollectionEnabled)
            {
                _syslogCollectionUpdateVM.Data.IsMinimumSeverityLevelFieldSelected = false;
            }
        }

        /// <summary>
        /// Ties state selection to duration in both directions: ticking duration ticks state, and
        /// unticking it unticks state. Severity is cleared whenever state ends up unticked or
        /// collection is disabled. Example: unticking duration leads to state false, and then
        /// severity false.
        /// </summary>
        private void HandleSyslogCollectionDurationChanges()
        {
            _syslogCollectionUpdateVM.Data.IsStateFieldSelected = _syslogCollectionUpdateVM.Data.IsDurationFieldSelected;
            if(!_syslogCollectionUpdateVM.Data.IsStateFieldSelected || !_syslogCollectionUpdateVM.Data.IsCollectionEnabled)
            {
                _syslogCollectionUpdateVM.Data.IsMinimumSeverityLevelFieldSelected = false;
            }
        }

        /// <summary>
        /// Acts only when severity becomes ticked: it forces state and duration on, so a selected
        /// severity level always comes with both. Unticking severity leaves the other two flags as
        /// they are, and IsCollectionEnabled is not checked here.
        /// </summary>
        private void HandleSyslogCollectionMinimumSeverityLevelChanges()
        {
            if (_syslogCollectionUpdateVM.Data.IsMinimumSeverityLevelFieldSelected)
            {
                _syslogCollectionUpdateVM.Data.IsStateFieldSelected = true;
                _syslogCollectionUpdateVM.Data.IsDurationFieldSelected = true;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Before OnInitializedAsync has built the EditContext, only a spinner is shown.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, nameof(EditForm.EditContext), _editContext);
            builder.AddComponentParameter(3, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The ChildContent lambda ignores its EditContext argument and always renders
            // BuildFormContent, which reads the component's own fields.
            builder.AddComponentParameter(4, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator comes before the summary so that the summary can list the
            // data-annotation messages raised on the view model.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container p-0 overflow-auto");

            // Each section gets its own region so that its helper can number its frames from 0
            // without clashing with the sequence numbers here.
            builder.OpenRegion(4);
            BuildNewSettingsFieldset(builder);
            builder.CloseRegion();

            builder.OpenRegion(5);
            BuildApplicationModeFieldset(builder);
            builder.CloseRegion();

            builder.OpenRegion(6);
            BuildProductTable(builder);
            builder.CloseRegion();

            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-primary");
            builder.AddAttribute(11, "type", "submit");
            // The only submit button in the form, so clicking it raises EditForm.OnSubmit.
            builder.AddContent(12, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNewSettingsFieldset(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "form-fieldset");
            builder.OpenElement(2, "legend");
            builder.AddAttribute(3, "class", "w-auto h4");
            builder.AddContent(4, _localize["New settings"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-row m-2");

            //Collection state
            BuildSelectField(builder, 7, "SyslogCollectionState", _localize["Collectin state"].Value,
                _syslogCollectionUpdateVM.Data.IsStateFieldSelected,
                isSelected =>
                {
                    _syslogCollectionUpdateVM.Data.IsStateFieldSelected = isSelected;
                    HandleSyslogCollectionStateChanges();
                },
                _syslogCollectionUpdateVM.Data.State,
                value =>
                {
                    // Parses the selected value's string form back into EState. If parsing fails,
                    // the out variable is default(EState), the enum's zero value. The coupling
                    // handler runs afterwards because a new state can change IsCollectionEnabled.
                    Enum.TryParse(value.ToString(), out EState state);
                    _syslogCollectionUpdateVM.Data.State = state;
                    HandleSyslogCollectionStateChanges();
                },
                null,
                BuildEnumOptions<EState>());

            //Collection duration
            BuildSelectField(builder, 8, "SyslogCollectionDuration", _localize["Duration"].Value,
                _syslogCollectionUpdateVM.Data.IsDurationFieldSelected,
                isSelected =>
                {
                    _syslogCollectionUpdateVM.Data.IsDurationFieldSelected = isSelected;
                    HandleSyslogCollectionDurationChanges();
                },
                _syslogCollectionUpdateVM.Data.Duration_H,
                value =>
                {
                    // Parsed the same way as the state value, with
                    // default(EHighVolumeDataCollectionDuration_H) on failure. The duration
                    // handler then re-ties the state and severity flags.
                    Enum.TryParse(value.ToString(), out EHighVolumeDataCollectionDuration_H duration);
                    _syslogCollectionUpdateVM.Data.Duration_H = duration;
                    HandleSyslogCollectionDurationChanges();
                },
                !_syslogCollectionUpdateVM.Data.IsCollectionEnabled,
                optionsBuilder =>
                {
                    // While collection is disabled, the field is also disabled and offers a single
                    // "0" option in place of the enum values.
                    if (_syslogCollectionUpdateVM.Data.IsCollectionEnabled)
                    {
                        BuildEnumOptions<EHighVolumeDataCollectionDuration_H>()(optionsBuilder);
                    }
                    else
                    {
                        optionsBuilder.AddMarkupContent(0, "<option value=\"0\"> 0 </option>");
                    }
                });

            //Minimum severity level
            BuildSelectField(builder, 9, "SyslogCollectionMinimumSeverityLevel", _localize["Minimum severity level"].Value,
                _syslogCollectionUpdateVM.Data.IsMinimumSeverityLevelFieldSelected,
                isSelected =>
                {
                    _syslogCollectionUpdateVM.Data.IsMinimumSeverityLevelFieldSelected = isSelected;
                    HandleSyslogCollectionMinimumSeverityLevelChanges();
                },
                _syslogCollectionUpdateVM.Data.MinimumSeverityLevel,
                value =>
                {
                    // A failed parse falls back to default(ESyslogSeverityLevel). The severity
                    // field is disabled whenever collection is disabled.
                    Enum.TryParse(value.ToString(), out ESyslogSeverityLevel severityLevel);
                    _syslogCollectionUpdateVM.Data.MinimumSeverityLevel = severityLevel;
                    HandleSyslogCollectionMinimumSeverityLevelChanges();
                },
                !_syslogCollectionUpdateVM.Data.IsCollectionEnabled,
                BuildEnumOptions<ESyslogSeverityLevel>());

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildApplicationModeFieldset(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "form-fieldset");
            builder.OpenElement(2, "legend");
            builder.AddAttribute(3, "class", "w-auto h4");
            builder.AddContent(4, _localize["Application mode"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-row m-2");
            builder.OpenComponent<UpdateDateTimeComponent>(7);
            // The callback only stores the chosen time; SendUpdateRequests reads it later. Null
            // means no time was chosen.
            builder.AddComponentParameter(8, "OnPredictedDateTimeChanged", EventCallback.Factory.Create<DateTime?>(this, dateTime =>
            {
                _syslogCollectionUpdateVM.PredictedDateTime = dateTime;
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildProductTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "overflow-auto");
            // Caps the table height so that long product lists scroll inside this div.
            builder.AddAttribute(4, "style", "max-height: 450px");
            builder.OpenElement(5, "table");
            builder.AddAttribute(6, "class", "table table-hover");

            builder.OpenElement(7, "thead");
            builder.AddAttribute(8, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(9, "tr");
            // An empty header cell sits above the checkbox column.
            builder.AddMarkupContent(10, "<th></th>");
            BuildHeaderCell(builder, 11, _localize["Hostname"].Value, false);
            // The true argument marks columns that are hidden below Bootstrap's md breakpoint.
            BuildHeaderCell(builder, 12, _localize["Product Id"].Value, true);
            BuildHeaderCell(builder, 13, _localize["Serial Number"].Value, true);
            BuildHeaderCell(builder, 14, _localize["IPV4 Address"].Value, false);
            BuildHeaderCell(builder, 15, _localize["Firmware"].Value, true);
            BuildHeaderCell(builder, 16, _localize["Description"].Value, true);
            BuildHeaderCell(builder, 17, _localize["Result"].Value, false);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "tbody");
            builder.AddAttribute(19, "class", "text-truncate");
            // Every row is wrapped in region 20 so that each row can reuse the same inner sequence
            // numbers. No key is set, so rows are matched by position when they are diffed.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                builder.OpenRegion(20);
                BuildProductRow(builder, productUpdateVM);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildProductRow(RenderTreeBuilder builder, ProductUpdateVM productUpdateVM)
        {
            builder.OpenElement(0, "tr");
            // The text colour of each row comes from the product's update state.
            builder.AddAttribute(1, "style", "color:" + GetFrontColor(productUpdateVM.State));

            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "align", "center");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            // Together, these three calls make a two-way checkbox binding, the same shape Blazor
            // uses for @bind. The checked attribute shows IsSelected, CreateBinder writes the new
            // bool back on change, and SetUpdatesAttributeName tells the renderer that the browser
            // updates "checked" itself.
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => productUpdateVM.IsSelected = value, productUpdateVM.IsSelected));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            // The cells follow the header order, and the same true/false values hide or show each
            // column so that headers and cells stay aligned.
            BuildCell(builder, 8, productUpdateVM.Hostname, false);
            BuildCell(builder, 9, productUpdateVM.ProductId, true);
            BuildCell(builder, 10, productUpdateVM.SerialNumber, true);
            BuildCell(builder, 11, productUpdateVM.IPAddress, false);
            BuildCell(builder, 12, productUpdateVM.FirmwareVersion, true);
            BuildCell(builder, 13, productUpdateVM.Description, true);
            BuildCell(builder, 14, productUpdateVM.StateDetails, false);

            builder.CloseElement();
        }

        private static void BuildHeaderCell(RenderTreeBuilder builder, int sequence, string text, bool hideOnSmallScreens)
        {
            BuildTableCell(builder, sequence, "th", text, hideOnSmallScreens);
        }

        private static void BuildCell(RenderTreeBuilder builder, int sequence, string text, bool hideOnSmallScreens)
        {
            BuildTableCell(builder, sequence, "td", text, hideOnSmallScreens);
        }

        /// <summary>
        /// The region opens at the caller's sequence, so the fixed inner numbers 0 to 2 can repeat
        /// across cells. Without hideOnSmallScreens, the cell gets no class at all.
        /// </summary>
        private static void BuildTableCell(RenderTreeBuilder builder, int sequence, string elementName, string text, bool hideOnSmallScreens)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, elementName);
            if (hideOnSmallScreens)
            {
                builder.AddAttribute(1, "class", "d-none d-md-table-cell align-self-center");
            }
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps TSelectFieldComponent with IsSelectionActivated always true. A null isDisabled
        /// leaves the IsDisabled parameter out, so the component keeps its own default; the state
        /// field passes null. The options fragment becomes the component's ChildContent.
        /// </summary>
        private void BuildSelectField<TValue>(RenderTreeBuilder builder, int sequence, string id, string label,
            bool isSelected, Action<bool> onSelectionChanged, TValue value, Action<object> onValueChanged,
            bool? isDisabled, RenderFragment options)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TSelectFieldComponent<TValue>>(0);
            builder.AddComponentParameter(1, "InputId", id);
            builder.AddComponentParameter(2, "InputLabel", label);
            builder.AddComponentParameter(3, "IsSelectionActivated", true);
            builder.AddComponentParameter(4, "IsSelected", isSelected);
            builder.AddComponentParameter(5, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, onSelectionChanged));
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "OnValueChanged", EventCallback.Factory.Create<object>(this, onValueChanged));
            if (isDisabled.HasValue)
            {
                builder.AddComponentParameter(8, "IsDisabled", isDisabled.Value);
            }
            builder.AddComponentParameter(9, "ChildContent", options);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment with one option per value of TEnum, in the order Enum.GetValues
        /// gives, which is sorted by underlying value. The option text comes from GetDescription
        /// and the value attribute holds the enum value itself. The onValueChanged handlers parse
        /// value.ToString() back into the enum.
        /// </summary>
        private static RenderFragment BuildEnumOptions<TEnum>() where TEnum : struct, Enum => builder =>
        {
            foreach (TEnum item in Enum.GetValues<TEnum>())
            {
                builder.OpenElement(0, "option");
                builder.AddAttribute(1, "value", item);
                builder.AddContent(2, item.GetDescription());
                builder.CloseElement();
            }
        };
    }
}
