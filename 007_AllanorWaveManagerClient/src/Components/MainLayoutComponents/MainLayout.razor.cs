/*
 * Acts as the application shell layout: it renders the toast host, navigation bar, left side bar,
 * the routed page body, an optional interface warning banner, the product detail panel and the
 * footer. During initialization, and only for an authenticated session, it starts the hub through
 * the signal manager and asks the interface service whether any interface is enabled; the answer,
 * negated, decides whether the banner shows. As a listener for two server signals, it re-runs that
 * check when interfaces are updated and turns alarm signals into warning toasts.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

using Blazored.Toast;
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents
{
    /// <summary>
    /// Body and the Localize lookup used below are not declared here, so they come from
    /// WMLayoutComponentBase; the two IListener implementations receive server signals through the
    /// Handle overloads.
    /// </summary>
    public class MainLayout:
        WMLayoutComponentBase,
        IListener<AlarmDesktopNotificationServerSignal>,
        IListener<InterfaceUpdatedServerSignal>
    {
        [Inject]
        IToastService _toastService { get; set; }

        /// <summary>
        /// True when no interface is enabled, and BuildRenderTree then inserts
        /// InterfaceWarningBanner. It stays false for unauthenticated users because the check is
        /// skipped.
        /// </summary>
        private bool _hasInterfaceWarning;

        [Inject]
        InterfaceService _interfaceService { get; set; }

        [Inject] SessionHandler _sessionHandler { get; set; }

        [Inject]
        SignalManager _signalManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users get neither the hub nor the interface query, so the warning
            // flag keeps its default of false.
            if (await _sessionHandler.IsUserAuthenticated())
            {
                

                // The hub is started first, and then the interface state is read once; later
                // changes arrive through Handle(InterfaceUpdatedServerSignal).
                await _signalManager.StartHub();
                bool hasEnable = await _interfaceService.HasAtLeastOneEnabledInterfaceAsync();
                _hasInterfaceWarning = !hasEnable;
            }

            await base.OnInitializedAsync();
        }
        /// <summary>
        /// Repeats the enabled-interface check from initialization and calls StateHasChanged so the
        /// banner appears or disappears. Being async void, the caller does not wait for the query
        /// to finish.
        /// </summary>
        public async void Handle(InterfaceUpdatedServerSignal signal)
        {
            bool hasEnable = await _interfaceService.HasAtLeastOneEnabledInterfaceAsync();

            _hasInterfaceWarning = !hasEnable;

            StateHasChanged();
        }

        /// <summary>
        /// Builds a toast message and title from the alarm type. A null Number means the alarm
        /// concerns the single Product in the signal, so the text names its firmware name and IP
        /// address. A non-null Number means a grouped alarm, so the text starts with that count
        /// instead. For example, a connection alarm with Number 3 and TriggeredIn_M 5 reads "3
        /// products unreachable for more than 5 min" after localization.
        /// </summary>
        public void Handle(AlarmDesktopNotificationServerSignal signal)
        {
            string msg = string.Empty;
            string title = string.Empty;

            // Alarm types without a case here leave msg and title empty, and a warning toast is
            // still shown with them.
            switch (signal.AlarmSettingDTO.Type)
            {
                case EAlarmType.ProductConnectionStateMonitoring:
                    // A TriggeredIn_M of 0 selects the wording without a duration; any other value
                    // is appended as a number of minutes.
                    if (signal.AlarmSettingDTO.TriggeredIn_M == 0)
                    {
                        msg = signal.Number == null ? $"{Localize["The product"]} {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["is not reachable"]}" : $"{signal.Number} {Localize["products unreachable"]}"; 
                        title = Localize[EAlarmType.ProductConnectionStateMonitoring.GetDescription()];
                    }
                    else
                    {
                        msg = signal.Number == null ? $"{Localize["The product"]} {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["is not reachable for more than"]} {signal.AlarmSettingDTO.TriggeredIn_M} {Localize["min"]}"
                                            : $"{signal.Number} {Localize["products unreachable for more than"]} {signal.AlarmSettingDTO.TriggeredIn_M} {Localize["min"]}";
                        title = Localize[EAlarmType.ProductConnectionStateMonitoring.GetDescription()];
                    }

                    break;
                case EAlarmType.ProductHighLevelSignalMonitoring:
                    // Threshold alarms quote ThresholdValue_dBm from the alarm setting, not a
                    // measured level of the product.
                    msg = signal.Number == null ? $"{Localize["The product"]} {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["has reached the high threshold of"]} {signal.AlarmSettingDTO.ThresholdValue_dBm} dBm"
                                : $"{signal.Number} {Localize["products reached the high threshold of"]} {signal.AlarmSettingDTO.ThresholdValue_dBm} dBm";
                    title = Localize[EAlarmType.ProductHighLevelSignalMonitoring.GetDescription()];
                    break;
                case EAlarmType.ProductLowLevelSignalMonitoring:
                    msg = signal.Number == null ? $"The product {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["has reached the low threshold of"]} {signal.AlarmSettingDTO.ThresholdValue_dBm} dBm"
                                : $"{signal.Number} {Localize["products reached the low threshold of"]} {signal.AlarmSettingDTO.ThresholdValue_dBm} dBm";
                    title = Localize[EAlarmType.ProductLowLevelSignalMonitoring.GetDescription()];
                    break;

                case EAlarmType.NetworkConfigurationChanged:
                    msg = signal.Number == null ? $"The configuration of the product {signal.Product.FirmwareName} - {signal.Product.IPAddress}  {Localize["has changed"]}" : $"The configuration of {signal.Number} {Localize["products has changed"]}"; ;
                    title = Localize[EAlarmType.NetworkConfigurationChanged.GetDescription()];
                    break;
                case EAlarmType.FirmwareChanged:
                    msg = signal.Number == null ? $"The firmware of the product {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["has changed"]}" : $"The firmware of {signal.Number} {Localize["products has changed"]}"; ;
                    title = Localize[EAlarmType.FirmwareChanged.GetDescription()];
                    break;
                case EAlarmType.ProductDiscovered:
                    msg = signal.Number == null ? $"{Localize["The product"]} {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["has been discovered"]}" : $"{signal.Number} {Localize["new products have been discovered"]}";
                    title = Localize[EAlarmType.ProductDiscovered.GetDescription()];
                    break;
                case EAlarmType.TelemetryDownMonitoring:
                    // Uses the same duration rule as the connection alarm: 0 gives the plain
                    // wording, and any other value adds "for more than N min".
                    if (signal.AlarmSettingDTO.TriggeredIn_M == 0)
                    {
                        msg = signal.Number == null ? $"{Localize["Telemetry is down for the product "]} {signal.Product.FirmwareName} - {signal.Product.IPAddress}" : $"{signal.Number} {Localize["telemetry down"]}";
                        title = Localize[EAlarmType.TelemetryDownMonitoring.GetDescription()];
                    }
                    else
                    {
                        msg = signal.Number == null ? $"{Localize["Telemetry is down for the product "]} {signal.Product.FirmwareName} - {signal.Product.IPAddress} {Localize["for more than"]} {signal.AlarmSettingDTO.TriggeredIn_M} {Localize["min"]}"
                                            : $"{signal.Number} {Localize["telemetry down for more than"]} {signal.AlarmSettingDTO.TriggeredIn_M} {Localize["min"]}";
                        title = Localize[EAlarmType.TelemetryDownMonitoring.GetDescription()];
                    }

                    break;
            }
            // Every alarm, whatever its type, is shown as a warning toast.
            _toastService.ShowWarning(msg, title);
        }

        /// <summary>
        /// Each call site has a fixed sequence number from 0 to 15 so the renderer can diff frames.
        /// The banner's number 13 is only emitted when _hasInterfaceWarning is true, and the
        /// numbers after it do not shift.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BlazoredToasts>(0);
            // Toasts appear bottom-right, close after a 7-second timeout and are cleared on
            // navigation.
            builder.AddComponentParameter(1, "Position", ToastPosition.BottomRight);
            builder.AddComponentParameter(2, "Timeout", 7);
            builder.AddComponentParameter(3, "RemoveToastsOnNavigation", true);
            builder.CloseComponent();

            builder.OpenComponent<NavigationBar>(4);
            builder.CloseComponent();
            builder.OpenComponent<LeftSideBar>(5);
            builder.CloseComponent();

            // Body sits in a row container, with the banner and the product detail panel stacked
            // below it in the column inside content-wrapper.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "content-wrapper");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex flex-column");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex flex-row");
            builder.AddContent(12, Body);
            builder.CloseElement();
            if (_hasInterfaceWarning)
            {
                builder.OpenComponent<InterfaceWarningBanner>(13);
                builder.CloseComponent();
            }
            builder.OpenComponent<ProductDetailComponent>(14);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<FooterComponent>(15);
            builder.CloseComponent();
        }
    }
}
