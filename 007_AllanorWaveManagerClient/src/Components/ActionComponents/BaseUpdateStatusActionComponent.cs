/*
 * Implements the shared behaviour of a Blazor form that switches products between activate and
 * deactivate states for a chosen duration. Subclasses supply the predefined durations, the custom
 * duration units and optional advanced settings. OnInitialized picks the first entry of each as
 * the default. The custom duration markup and the action type handler both write into the shared
 * duration fields. HandleActionSubmit reads those fields, checks the product selection and the
 * duration limit, and only then calls StartActionsAsync.
 */
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public abstract partial class BaseUpdateStatusActionComponent : BaseActionComponent
{
    /// <summary>
    /// When the predefined duration choice equals this value, the duration is taken as the custom
    /// value multiplied by the custom unit.
    /// </summary>
    private const int CUSTOM_OPTION_VALUE = -1;

    protected EUpdateStatusActionType   _updateStatusActionType;
    /// <summary>
    /// Selected key from the predefined durations, or CUSTOM_OPTION_VALUE; set to 0 when the type
    /// switches to Desactivate.
    /// </summary>
    protected int                       _predifinedUpdateStatusActionDuration;
    protected int                       _customUpdateStatusActionDurationValue;
    /// <summary>
    /// Key of the selected custom unit, used as a multiplier of the custom value.
    /// </summary>
    protected int                       _customUpdateStatusActionDurationUnit;
    /// <summary>
    /// Final duration computed on submit, after the custom value and unit have been applied.
    /// </summary>
    protected int                       _updateStatusActionDuration;

    private Dictionary<int, string>     _durationValue2DurationDescriptions;

    /// <summary>
    /// The first entry is the default choice and the last entry's key is the largest duration
    /// allowed on submit.
    /// </summary>
    protected abstract Dictionary<int, string>      GetDurationValue2DurationDescriptions();
    /// <summary>
    /// The first key is the default unit. With exactly one entry the unit is shown as a label
    /// rather than a select.
    /// </summary>
    protected abstract Dictionary<int, string>      GetCustomDurationUnits();
    protected abstract bool                         HasAdvancedSettings();
    protected abstract RenderFragment               GetAdvancedSettingRenderFragment();
    [Inject] private    IStringLocalizer<BaseUpdateStatusActionComponent> _localize { get; set; }

    protected override void OnInitialized()
    {
        _updateStatusActionType = EUpdateStatusActionType.Activate;
        _durationValue2DurationDescriptions = GetDurationValue2DurationDescriptions();
        // First() throws on an empty dictionary, so subclasses must return at least one duration.
        _predifinedUpdateStatusActionDuration = _durationValue2DurationDescriptions.First().Key;
        _customUpdateStatusActionDurationValue = _durationValue2DurationDescriptions.First().Key;
        _customUpdateStatusActionDurationUnit = GetCustomDurationUnits().First().Key;
        base.OnInitialized();
    }
    protected virtual async Task HandleActionSubmit()
    {
        if (_editContext.Validate())
        {
            IEnumerable<ProductActionVM> selectedProducts = _productActionVMs.Where(p => p.IsSelected);
            if (selectedProducts.Any())
            {
                // One selected product that is not Online rejects the whole submission.
                if (selectedProducts.Any(p => p.State != EProductState.Online))
                {
                    _toastService.ShowWarning(_localize["Please select only online products"]);
                    return;
                }
                _updateStatusActionDuration = _predifinedUpdateStatusActionDuration;
                if (_predifinedUpdateStatusActionDuration == CUSTOM_OPTION_VALUE)
                {
                    // Example: a custom value of 3 with unit key 60 gives 180, which is then
                    // checked against the largest predefined key.
                    _updateStatusActionDuration = (_customUpdateStatusActionDurationValue * _customUpdateStatusActionDurationUnit);
                }
                KeyValuePair<int, string> maximumDuration = GetDurationValue2DurationDescriptions().Last();
                if (_updateStatusActionDuration > maximumDuration.Key)
                {
                    // The description is joined to the text before the localizer lookup, so the
                    // lookup key varies with the maximum's description.
                    _toastService.ShowWarning(_localize["Please provide a duration no greater than " + maximumDuration.Value]);
                    return;
                }
                await StartActionsAsync();
            }
            else
            {
                // Reached when no product is selected; a failed validation shows nothing here.
                _toastService.ShowWarning(_localize["Please select at least one online product"]);
            }
        }
    }
    protected virtual RenderFragment GetCustomDurationRenderFragment()
    {
        return builder =>
        {
            // The sequence numbers grow in the same order on every render, so the diff sees a
            // stable structure for each branch.
            int sequence = 0;
            builder.OpenElement(sequence++, "input");
            builder.AddAttribute(sequence++, "type", "number");
            builder.AddAttribute(sequence++, "id", "inputMaximumTopAccessPoints");
            builder.AddAttribute(sequence++, "class", "form-control mx-2");
            builder.AddAttribute(sequence++, "min", "1");
            builder.AddAttribute(sequence++, "step", "1");
            builder.AddAttribute(sequence++, "value", BindConverter.FormatValue(_customUpdateStatusActionDurationValue));
            // The binder writes each parsed input into the custom value field, which is read again
            // on submit.
            builder.AddAttribute(sequence++, "oninput", EventCallback.Factory.CreateBinder<int>(this, v => _customUpdateStatusActionDurationValue = v, _customUpdateStatusActionDurationValue));
            builder.CloseElement();
            Dictionary<int, string> customDurationUnits = GetCustomDurationUnits();
            if (customDurationUnits.Count() == 1)
            {
                builder.OpenElement(sequence++, "label");
                builder.AddAttribute(sequence++, "class", "m-0");
                builder.AddContent(sequence++, customDurationUnits.First().Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(sequence++, "select");
                builder.AddAttribute(sequence++, "class", "form-select");
                builder.AddAttribute(sequence++, "value", BindConverter.FormatValue(_customUpdateStatusActionDurationUnit));
                builder.AddAttribute(sequence++, "onchange", EventCallback.Factory.CreateBinder<int>(this, v => _customUpdateStatusActionDurationUnit = v, _customUpdateStatusActionDurationUnit));
                foreach (KeyValuePair<int, string> value2Description in GetCustomDurationUnits())
                {
                    builder.OpenElement(sequence++, "option");
                    builder.AddAttribute(sequence++, "value", value2Description.Key);
                    builder.AddContent(sequence++, value2Description.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        };
    }
    /// <summary>
    /// The event value is converted to an int and then cast to the action type. Deactivation forces
    /// the predefined duration to 0, and any other type restores the first predefined key.
    /// </summary>
    protected virtual void OnUpdateStatusActionTypeChanged(ChangeEventArgs args)
    {
        _updateStatusActionType = (EUpdateStatusActionType)Convert.ToInt32(args.Value!);
        _predifinedUpdateStatusActionDuration = (_updateStatusActionType == EUpdateStatusActionType.Desactivate ? 0 : _durationValue2DurationDescriptions.First().Key);
        StateHasChanged();
    }
}
