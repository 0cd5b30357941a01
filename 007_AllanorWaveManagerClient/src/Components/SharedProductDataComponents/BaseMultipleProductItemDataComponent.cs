/*
 * Declares three boolean Blazor parameters (edition, selection and increment flags) on a
 * WMComponentBase subclass, so parent markup can set them.
 */
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents;

public class BaseMultipleProductItemDataComponent : WMComponentBase
{
    [Parameter]
    
    public bool IsEditionActivated { get; set; }
    
    [Parameter]
    
    public bool IsSelectionActivated { get; set; }
    
    [Parameter]
    
    public bool IsIncrementActivated { get; set; }
}
