/*
 * Wraps every authorized page in a shell of toasts, a top navigation bar, the left sidebar, the
 * page body with an optional MQTT warning banner and a product detail panel, and a footer. On
 * initialization it sends any /Account path back to the root with a full reload, then opens the
 * hub connection and fetches the current MQTT connection state. Two signal handlers keep it live:
 * alarm notifications become warning toasts, and MQTT state updates show or hide the banner.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents;

public class MainAuthorizedLayout : WMLayoutComponentBase, IListener<AlarmDesktopNotificationServerSignal>, IListener<MqttConnectionStateUpdatedServerSignal>
{
    [Inject]
    private IToastService _toastService { get; set; }
    [Inject]
    private Handlers.SessionHandler _sessionHandler { get; set; }
    [Inject]
    private CollectSettingService _collectSettingService { get; set; }
    
    [Inject]
    private NavigationManager _navigationManager { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    
    /// <summary>
    /// Starts true so the banner stays hidden until the initial state fetch finishes; a null
    /// response from that fetch sets it to false.
    /// </summary>
    private bool _isMqttClientConnected = true;
    
    protected override void OnInitialized()
    {
        var uri = new Uri(_navigationManager.Uri);
        
        // Case-insensitive prefix check: "/Account/3" and "/account" both force a reload to "/",
        // the mirror of NoAuthorizedLayout's redirect.
        if (uri.AbsolutePath.ToLowerInvariant().StartsWith($"/{"Account".ToLowerInvariant()}"))
        {
            _navigationManager.NavigateTo($"/", true);
        }
    }
    
    protected override async Task OnInitializedAsync()
    {
        // The hub connection is awaited before the MQTT state query, so the two run in sequence.
        await _sessionHandler.HandleHubConnection();
        var mqttConnectionState = await _collectSettingService.GetMqttConnectionState();
        _isMqttClientConnected = mqttConnectionState?.IsConnected ?? false;
    }
    
    public void Handle(AlarmDesktopNotificationServerSignal signal)
    {
        _toastService.ShowWarning(signal.Description);
    }

    public void Handle(MqttConnectionStateUpdatedServerSignal obj)
    {
        _isMqttClientConnected = obj.IsConnected;
        
        // The signal does not arrive through a Blazor UI event, so without this call the banner
        // would not re-render.
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    html, body {\r\n        overflow-y: hidden;\r\n        height: 100%;\r\n        overflow-x: auto;\r\n    }\r\n</style>\r\n\r\n");

        builder.OpenComponent<BlazoredToasts>(1);
        builder.AddComponentParameter(2, "Position", ToastPosition.BottomRight);
        // Toasts disappear after 7 seconds and are also cleared on navigation.
        builder.AddComponentParameter(3, "Timeout", 7);
        builder.AddComponentParameter(4, "RemoveToastsOnNavigation", true);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n\r\n");

        builder.OpenComponent<NavigationBar>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n");
        builder.OpenComponent<LeftSideBar>(8);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n\r\n\r\n");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "content-wrapper overflow-auto");
        builder.AddAttribute(12, "style", "height: 85vh;");
        builder.AddContent(13, Body);
        // The banner goes after Body, inside the scrolling content wrapper.
        if (!_isMqttClientConnected)
        {
            builder.OpenComponent<MqttConnectionStateWarningBanner>(14);
            builder.CloseComponent();
        }
        builder.OpenComponent<ProductDetailComponent>(15);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n\r\n\r\n");

        builder.OpenComponent<FooterComponent>(17);
        builder.CloseComponent();
    }
}
