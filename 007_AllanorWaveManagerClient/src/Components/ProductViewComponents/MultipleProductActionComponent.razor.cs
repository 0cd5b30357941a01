/*
 * Declares a Blazor component's bulk product actions as parameters. It holds no product data of
 * its own and passes every request up to its parent through a parameterless EventCallback, so the
 * parent decides what each action does. An injected string localizer, keyed to this component's
 * type, is its only service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents;

public partial class MultipleProductActionComponent
{
    /// <summary>
    /// Each EventCallback carries no argument, so the handler gets only the signal and must take
    /// any data it needs from the parent's own state. A callback the parent never binds stays
    /// default, and invoking it does nothing.
    /// </summary>
    [Parameter]
    public EventCallback UpdateSelectedProductFirmwaresRequested { get; set; }
    [Parameter]
    public EventCallback ApplySelectedProductReferenceConfigurationsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductSystemSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductNetworkInterfaceSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductWirelessInterfaceSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductWirelessElementSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductWebServerAccessSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductStatusSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductRoamingCollectionSettingsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductSyslogCollectionSettingsRequested { get; set; }
    [Parameter]
    public EventCallback ResetSelectedProductToFactorySettingsRequested { get; set; }
    [Parameter]
    public EventCallback DisplaySelectedProductChartsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateSelectedProductLedTrackingStatusesRequested { get; set; }
    [Parameter]
    public EventCallback RunPingTestRequested { get; set; }
    [Parameter]
    public EventCallback RunBandwidthTestRequested { get; set; }
    [Parameter]
    public EventCallback ClearSelectedProductStorageRequested { get; set; }
    /// <summary>
    /// Invoking an EventCallback also makes Blazor re-render the component that supplied the
    /// handler, so the parent view refreshes once the handler finishes.
    /// </summary>
    [Parameter]
    public EventCallback RebootSelectedProductsRequested { get; set; }
    [Parameter]
    public EventCallback PingSelectedProductsRequested { get; set; }
    [Parameter]
    public EventCallback ValidateSelectedProductsRequested { get; set; }
    [Parameter]
    public EventCallback ExportSelectedProductsRequested { get; set; }
    [Parameter]
    public EventCallback DeleteSelectedProductsRequested { get; set; }
    [Parameter]
    public EventCallback AssociateNewProductsRequested { get; set; }
    [Parameter]
    public EventCallback UpdateProductLicensesRequested { get; set; }
    [Parameter]
    public EventCallback DeactivateProductLicensesRequested { get; set; }

    /// <summary>
    /// The dependency injection container sets this when the component is created, before its
    /// parameters are assigned. Lookups resolve against resources tied to this component's type.
    /// </summary>
    [Inject]
    private IStringLocalizer<MultipleProductActionComponent> _localize { get; set; }
}
