/*
 * Adapts customizable product data to DataAnnotations validation. The localizer passed to the
 * constructor is forwarded to the data's own Validate call.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;

public class GroupAssignmentCustomizationVM : IValidatableObject
{
    private IStringLocalizer _localize { get; set; }
    public CustomizableProductDataVM CustomizableData { get; set; } = null!;

    public GroupAssignmentCustomizationVM(IStringLocalizer localize)
    {
        _localize = localize;
    }


    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A null CustomizableData yields no results, so the object counts as valid rather than
        // throwing.
        foreach (ValidationResult result in CustomizableData?.Validate(_localize) ?? Enumerable.Empty<ValidationResult>())
        {
            yield return result;
        }
    }
}
