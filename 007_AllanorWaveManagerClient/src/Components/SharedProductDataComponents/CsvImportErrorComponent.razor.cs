/*
 * Code-behind for a Blazor component that takes a CSV validation result as a parameter and gets a
 * localizer typed to this component injected.
 */
using Allanor.WaveManager.Client.Attributes;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents;

public partial class CsvImportErrorComponent : WMComponentBase
{
    /// <summary>
    /// The default! only silences the nullable warning; the value comes from the parent's parameter
    /// binding.
    /// </summary>
    [Parameter] public CsvValidationResult Result { get; set; } = default!;

    [Inject] private IStringLocalizer<CsvImportErrorComponent> _localize { get; set; } = default!;
}
