/*
 * Renders one expandable section per network interface in MultipleData, each starting open, titled
 * with a localized string built from the interface label, and holding a
 * NetworkInterfaceDataComponent bound to that item. The edit, selection and increment flags from
 * the base class are handed unchanged to every child, so one setting on this component switches
 * the mode of all listed interfaces.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
  /// <summary>
  /// Multiple network interface data component
  /// </summary>
  public class MultipleNetworkInterfaceDataComponent : BaseMultipleProductItemDataComponent
  {
    [Parameter] public List<NetworkInterfaceDataVM> MultipleData { get; set; }
    [Inject] private IStringLocalizer<MultipleNetworkInterfaceDataComponent> _localize { get; set; }


    /*************/
    /*** OTHER ***/
    /*************/
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // MultipleData must be set before rendering; an empty list renders nothing. Each iteration
      // reuses sequence numbers 0 to 11 and no key is set, so the renderer matches sections to
      // items by position.
      foreach (var ni in MultipleData)
      {
        builder.OpenComponent<CollapseIconComponent>(0);
        builder.AddComponentParameter(1, "BeginOpen", true);
        builder.AddComponentParameter(2, "Title", (RenderFragment)(titleBuilder =>
        {
          titleBuilder.OpenElement(3, "p");
          titleBuilder.AddAttribute(4, "class", "m-0 prd-detail-title");
          titleBuilder.AddContent(5, _localize["Network interface " + ni.Label]);
          titleBuilder.CloseElement();
        }));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(contentBuilder =>
        {
          contentBuilder.OpenComponent<NetworkInterfaceDataComponent>(7);
          contentBuilder.AddComponentParameter(8, "Data", ni);
          contentBuilder.AddComponentParameter(9, "IsEditionActivated", IsEditionActivated);
          contentBuilder.AddComponentParameter(10, "IsSelectionActivated", IsSelectionActivated);
          contentBuilder.AddComponentParameter(11, "IsIncrementActivated", IsIncrementActivated);
          contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
      }
    }


    [Inject] private IJSRuntime JSRuntime { get; set; }
  }
}
