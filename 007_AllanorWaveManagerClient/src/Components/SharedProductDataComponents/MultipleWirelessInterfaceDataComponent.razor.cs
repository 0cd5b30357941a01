/*
 * Renders one expandable section per wireless interface in MultipleData, each starting open,
 * titled with a localized string built from the interface name, and containing a
 * WirelessInterfaceDataComponent bound to that item. Only the edit and selection flags are
 * forwarded to the children; the inherited increment flag is not.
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
  /// Multiple wireless interface data component
  /// </summary>
  public class MultipleWirelessInterfaceDataComponent : BaseMultipleProductItemDataComponent
  {
    [Parameter] public List<WirelessInterfaceDataVM> MultipleData { get; set; }
    [Inject] private IStringLocalizer<MultipleWirelessInterfaceDataComponent> _localize { get; set; }


    /*************/
    /*** OTHER ***/
    /*************/
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // MultipleData must be non-null; an empty list renders nothing. Each title and content
      // fragment captures its own wi, because a foreach variable is fresh per iteration, so
      // sections do not all show the last interface.
      foreach (var wi in MultipleData)
      {
        builder.OpenComponent<CollapseIconComponent>(0);
        builder.AddComponentParameter(1, "BeginOpen", true);
        builder.AddComponentParameter(2, "Title", (RenderFragment)(titleBuilder =>
        {
          titleBuilder.OpenElement(3, "p");
          titleBuilder.AddAttribute(4, "class", "m-0 prd-detail-title");
          titleBuilder.AddContent(5, _localize["Wireless interface " + wi.WirelessInterfaceName]);
          titleBuilder.CloseElement();
        }));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(contentBuilder =>
        {
          contentBuilder.OpenComponent<WirelessInterfaceDataComponent>(7);
          contentBuilder.AddComponentParameter(8, "Data", wi);
          contentBuilder.AddComponentParameter(9, "IsEditionActivated", IsEditionActivated);
          contentBuilder.AddComponentParameter(10, "IsSelectionActivated", IsSelectionActivated);
          contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
      }
    }


    [Inject] private IJSRuntime JSRuntime { get; set; }
  }
}
