/*
 * Provides the page shell for unauthenticated views: toasts, a modal host, and a login-page
 * container around the body. On initialization, any path outside /Account triggers a full reload
 * to the account page for the Login operation, the mirror of MainAuthorizedLayout's redirect.
 */
using Blazored.Modal;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents;

public class NoAuthorizedLayout : Microsoft.AspNetCore.Components.LayoutComponentBase
{
    [Inject]
    private NavigationManager _navigationManager { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    protected override void OnInitialized()
    {
        var uri = new Uri(_navigationManager.Uri);
        
        // The target path starts with "/Account", which passes this lowercase check after the
        // reload, so the redirect does not repeat. For example, "/Inventory/WiFiView" goes to
        // "/Account/{Login value}" once.
        if (!uri.AbsolutePath.ToLowerInvariant().StartsWith($"/{"Account".ToLowerInvariant()}"))
        {
            _navigationManager.NavigateTo($"/{"Account"}/{(int)Allanor.WaveManager.Shared.Enums.EAccountManagementOperationType.Login}", true);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BlazoredToasts>(0);
        builder.AddComponentParameter(1, "Position", ToastPosition.BottomRight);
        builder.AddComponentParameter(2, "RemoveToastsOnNavigation", true);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<BlazoredModal>(4);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n\r\n\r\n");

        // The body is always wrapped in the login-page container with a fixed minimum height.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "login-page");
        builder.AddAttribute(8, "style", "min-height: 512.391px;");
        builder.AddContent(9, Body);
        builder.CloseElement();
    }
}
