/*
 * Renders a static warning alert saying the service is not connected to the remote broker. Both
 * the "Warning" label and the message text come from the localizer, using their English text as
 * keys.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents;

public class MqttConnectionStateWarningBanner : ComponentBase
{
    [Inject]
    private IStringLocalizer<MqttConnectionStateWarningBanner> _localize { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert alert-warning warningbanner d-flex align-items-center justify-content-center");
        builder.AddAttribute(2, "role", "alert");
        builder.AddMarkupContent(3, "<i class=\"fas fa-exclamation-triangle\"></i>\r\n    ");
        builder.OpenElement(4, "strong");
        builder.AddAttribute(5, "class", "mx-2");
        builder.AddContent(6, _localize["Warning"].Value);
        // The exclamation mark is appended outside the localized string, so translations of
        // "Warning" should not include one.
        builder.AddContent(7, "!");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "class", "alert-link");
        builder.AddContent(11, _localize["WaveManager service is not connected to the remote broker."].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
