/*
 * Stacks six cellular element traces in one card: SIM, data volume, RSSI, RSRP, RSRQ and SINR. The
 * card body grows with its content up to 80% of the viewport height and then scrolls. No
 * parameters are passed, so each trace fetches and draws its own data on its own.
 */
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class CellularElementChartComponent : WMComponentBase {

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = default!;

	protected override void BuildRenderTree(RenderTreeBuilder __builder) {
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "card me-md-2");
		__builder.OpenElement(2, "div");
		__builder.AddAttribute(3, "class", "card-body overflow-auto");
		// Unlike a fixed height, max-height lets the card shrink when the traces render short,
		// while still capping it and scrolling past 80vh.
		__builder.AddAttribute(4, "style", "max-height: 80vh;");
		__builder.OpenComponent<CellularElementSimTraceComponent>(5);
		__builder.CloseComponent();
		// The whitespace markup takes the even sequence numbers between components, so inserting a
		// trace means renumbering everything after it.
		__builder.AddMarkupContent(6, "\r\n        ");
		__builder.OpenComponent<CellularElementDataVolumeTraceComponent>(7);
		__builder.CloseComponent();
		__builder.AddMarkupContent(8, "\r\n        ");
		__builder.OpenComponent<CellularElementRssiTraceComponent>(9);
		__builder.CloseComponent();
		__builder.AddMarkupContent(10, "\r\n        ");
		__builder.OpenComponent<CellularElementRsrpTraceComponent>(11);
		__builder.CloseComponent();
		__builder.AddMarkupContent(12, "\r\n        ");
		__builder.OpenComponent<CellularElementRsrqTraceComponent>(13);
		__builder.CloseComponent();
		__builder.AddMarkupContent(14, "\r\n        ");
		__builder.OpenComponent<CellularElementSinrTraceComponent>(15);
		__builder.CloseComponent();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
