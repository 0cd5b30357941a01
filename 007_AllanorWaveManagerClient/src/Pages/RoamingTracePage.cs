/*
 * Authorized page for one product's wireless interface, taking `ProductId` and an integer
 * `WirelessInterfaceId` from the route. It renders a heading with a product summary card, then the
 * interface's roaming trace, then every archive the user has opened, then a grid of roaming-record
 * archives. The grid's two callbacks each append a `RoamingTraceComponent` fragment, bound to
 * either a stored or a local archive, to `_openedBigDataArchives` and then re-render. Because
 * nothing in the class removes fragments from that list, opened archives pile up for as long as
 * the page lives.
 */
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents;
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.RoamingChartComponents;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Pages
{
    [Authorize]
    [Route("/RoamingTrace/{ProductId}/{WirelessInterfaceId:int}")]
    public class RoamingTracePage : WMComponentBase
    {
        [Parameter] public string ProductId { get; set; }
        [Parameter] public int WirelessInterfaceId { get; set; }

        [Inject] private IStringLocalizer<RoamingTracePage> _localize { get; set; }
        /// <summary>
        /// Holds one fragment per opened archive, in the order they were opened. They are rendered
        /// between the trace and the archive grid.
        /// </summary>
        private List<RenderFragment> _openedBigDataArchives = new List<RenderFragment>();
        [Inject] IJSRuntime JSRuntime { get; set; }

        protected override void OnInitialized()
        {
            // Announces on startup that any open product detail should close, before the base
            // initialization runs.
            _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();
        }

        private async void OnViewStoredRoamingArchiveDataRequested(StoredBigDataArchiveVM storedRoamingArchiveVM)
        {
            // The closure captures this archive view model, so the fragment keeps rendering that
            // same archive on every later render.
            _openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(RoamingTraceComponent));
                builder.AddAttribute(1, "StoredRoamingArchive", storedRoamingArchiveVM);
                builder.CloseComponent();
            });
            // An explicit re-render is required so the newly added fragment appears.
            StateHasChanged();
        }

        private async void OnViewLocalRoamingArchiveDataRequested(LocalBigDataArchiveVM<RoamingRecordDTO> localRoamingArchive)
        {
            _openedBigDataArchives.Add(builder =>
            {
                builder.OpenComponent(0, typeof(RoamingTraceComponent));
                // The local archive is passed under a different parameter name than the stored
                // one, which is what tells the trace component its source.
                builder.AddAttribute(1, "LocalRoamingArchive", localRoamingArchive);
                builder.CloseComponent();
            });
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column p-3 m-0");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex flex-row align-items-center");
            builder.OpenElement(4, "h1");
            builder.AddAttribute(5, "style", "font-variant:small-caps");
            builder.AddContent(6, _localize["Roaming monitor"].Value);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "ms-auto d-none d-md-block");
            builder.OpenComponent<ProductSumarryCardComponent>(9);
            builder.AddComponentParameter(10, "ProductId", ProductId);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<RoamingTraceComponent>(11);
            // The same interface id is given to the archive grid as `ProductItemId`, so the trace
            // and the archives shown refer to the same interface.
            builder.AddComponentParameter(12, "WirelessInterfaceId", (int?)WirelessInterfaceId);
            builder.CloseComponent();

            foreach (RenderFragment openedArchive in _openedBigDataArchives)
            {
                // Each fragment is added as its own content region, so reusing one sequence number
                // inside the loop still yields separate subtrees.
                builder.AddContent(13, openedArchive);
            }

            builder.OpenComponent<BigDataArchiveGridComponent<RoamingRecordDTO>>(14);
            // The `RoamingRecords` type, together with the product and interface ids, tells the
            // grid which archives to list.
            builder.AddComponentParameter(15, "DataType", EBigDataType.RoamingRecords);
            builder.AddComponentParameter(16, "ProductId", ProductId);
            builder.AddComponentParameter(17, "ProductItemId", (int?)WirelessInterfaceId);
            builder.AddComponentParameter(18, "Description", _localize["Roaming archives"].Value);
            builder.AddComponentParameter(19, "ViewStoredBigDataArchiveDataRequested",
                EventCallback.Factory.Create<StoredBigDataArchiveVM>(this, OnViewStoredRoamingArchiveDataRequested));
            builder.AddComponentParameter(20, "ViewLocalBigDataArchiveDataRequested",
                EventCallback.Factory.Create<LocalBigDataArchiveVM<RoamingRecordDTO>>(this, OnViewLocalRoamingArchiveDataRequested));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
