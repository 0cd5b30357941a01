/*
 * Renders a card whose body is fixed at 80% of the viewport height and scrolls on overflow,
 * stacking the transmit bandwidth speed trace above the receive trace. Neither trace receives
 * parameters, so each loads and draws its own data.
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

public class BandwidthChartComponent : WMComponentBase {

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = default!;

	protected override void BuildRenderTree(RenderTreeBuilder __builder) {
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "card me-md-2");
		__builder.OpenElement(2, "div");
		__builder.AddAttribute(3, "class", "card-body overflow-auto");
		__builder.AddAttribute(4, "style", "height: 80vh;");
		// Sequence numbers are fixed literals so Blazor's diff can match frames across renders;
		// keep them unique and increasing when inserting traces.
		__builder.OpenComponent<BandwidthTXSpeedTraceComponent>(5);
		__builder.CloseComponent();
		__builder.AddMarkupContent(6, "\r\n        ");
		__builder.OpenComponent<BandwidthRXSpeedTraceComponent>(7);
		__builder.CloseComponent();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
