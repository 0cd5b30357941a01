/*
 * Renders one expandable section per wireless element, each starting open with a localized title
 * built from the element name. Inside each section the element's own data component comes first.
 * Then, when any exist, the wireless interfaces whose WirelessElementName matches are shown
 * through a nested MultipleWirelessInterfaceDataComponent in a padded div. Edit and selection
 * flags flow down to both levels; the increment flag is not passed on.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
  /// <summary>
  /// Multiple wireless element data component
  /// </summary>
  public class MultipleWirelessElementDataComponent : BaseMultipleProductItemDataComponent
  {
    [Parameter] public List<WirelessElementDataVM> MultipleWirelessElementData { get; set; }
    [Parameter] public List<WirelessInterfaceDataVM> MultipleWirelessInterfaceData { get; set; }
    [Inject] private IStringLocalizer<MultipleWirelessElementDataComponent> _localize { get; set; }


    /*************/
    /*** OTHER ***/
    /*************/
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      foreach (var element in MultipleWirelessElementData)
      {
        // Interfaces are grouped by exact string equality of the element name. With elements A and
        // B and interfaces named A, A and B, section A gets two interfaces and B gets one. An
        // interface whose name matches no element appears nowhere, and a null interface list
        // leaves relatedInterfaces null.
        var relatedInterfaces = MultipleWirelessInterfaceData?
          .Where(wi => wi.WirelessElementName == element.WirelessElementName)
          .ToList();

        builder.OpenComponent<CollapseIconComponent>(0);
        builder.AddComponentParameter(1, "BeginOpen", true);
        builder.AddComponentParameter(2, "Title", (RenderFragment)(titleBuilder =>
        {
          titleBuilder.OpenElement(3, "p");
          titleBuilder.AddAttribute(4, "class", "m-0 prd-detail-title");
          titleBuilder.AddContent(5, _localize["Wireless element " + element.WirelessElementName]);
          titleBuilder.CloseElement();
        }));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(contentBuilder =>
        {
          contentBuilder.OpenComponent<WirelessElementDataComponent>(7);
          contentBuilder.AddComponentParameter(8, "Data", element);
          contentBuilder.AddComponentParameter(9, "IsEditionActivated", IsEditionActivated);
          contentBuilder.AddComponentParameter(10, "IsSelectionActivated", IsSelectionActivated);
          contentBuilder.CloseComponent();

          // A null or empty result skips the nested block entirely, so an element without
          // interfaces shows only its own fields.
          if (relatedInterfaces?.Any() == true)
          {
            contentBuilder.OpenElement(11, "div");
            contentBuilder.AddAttribute(12, "class", "px-2");
            contentBuilder.OpenComponent<MultipleWirelessInterfaceDataComponent>(13);
            contentBuilder.AddComponentParameter(14, "MultipleData", relatedInterfaces);
            contentBuilder.AddComponentParameter(15, "IsEditionActivated", IsEditionActivated);
            contentBuilder.AddComponentParameter(16, "IsSelectionActivated", IsSelectionActivated);
            contentBuilder.CloseComponent();
            contentBuilder.CloseElement();
          }
        }));
        builder.CloseComponent();
      }
    }


    [Inject] private IJSRuntime JSRuntime { get; set; }
  }
}
