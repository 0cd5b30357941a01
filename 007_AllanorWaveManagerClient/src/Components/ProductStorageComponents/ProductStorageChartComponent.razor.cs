/*
 * Draws a pie chart of one product's storage from the ProductStorageStatusVM parameter, with one
 * slice for available space and one slice per big data type. OnInitialized sets the chart options
 * once and OnParametersSet rebuilds the slice list. The render tree hands that list to an
 * ApexChart and captures a reference to it, which OnAfterRenderAsync then uses to push the
 * refreshed series and options. Exceptions raised while setting parameters or refreshing the chart
 * are written to the console instead of propagating.
 */
using Allanor.WaveManager.Client.Components.ProductStorageComponents.ViewModels;
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ProductStorageComponents
{
    /// <summary>
    /// One pie slice: its CSS color, its size in bytes and its label.
    /// </summary>
    public class StorageDashboardChartItem
    {
        public string Color { get; set; }

        public long Value_B { get; set; }

        public string Description { get; set; }
    }

    public class ProductStorageChartComponent : WMComponentBase
    {
        /// <summary>
        /// The same list instance is bound to the series on every render and is refilled in place
        /// by OnParametersSet.
        /// </summary>
        private List<StorageDashboardChartItem> StorageDashboardChartItems { get; set; } = new List<StorageDashboardChartItem>();
        private ApexChartOptions<StorageDashboardChartItem> _storageDashboardChartOptions { get; set; } = new ApexChartOptions<StorageDashboardChartItem>
        {
        };
        [Parameter]
        public ProductStorageStatusVM ProductStorageStatusVM { get; set; }
        [Inject]
        private IStringLocalizer<ProductStorageChartComponent> _localize { get; set; }

        private ApexChart<StorageDashboardChartItem> _storageApexChart;

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Builds a 300px-high div around the chart. The single series plots Description as X,
        /// Value_B (a long widened to decimal) as Y and Color as each point's color.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "height:300px;");
            builder.OpenComponent<ApexChart<StorageDashboardChartItem>>(2);
            builder.AddAttribute(3, "Options", _storageDashboardChartOptions);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(seriesBuilder =>
            {
                seriesBuilder.OpenComponent<ApexPointSeries<StorageDashboardChartItem>>(5);
                seriesBuilder.AddAttribute(6, "Items", (IEnumerable<StorageDashboardChartItem>)StorageDashboardChartItems);
                seriesBuilder.AddAttribute(7, "Name", (string)_localize["Storage details"]);
                seriesBuilder.AddAttribute(8, "SeriesType", SeriesType.Pie);
                seriesBuilder.AddAttribute(9, "XValue", (Func<StorageDashboardChartItem, object>)(e => e.Description));
                seriesBuilder.AddAttribute(10, "YValue", (Func<StorageDashboardChartItem, decimal?>)(e => e.Value_B));
                seriesBuilder.AddAttribute(11, "PointColor", (Func<StorageDashboardChartItem, string>)(e => e.Color));
                seriesBuilder.AddAttribute(12, "ShowDataLabels", true);
                seriesBuilder.CloseComponent();
            }));
            // The field is set only once the chart component exists, so it is still null before
            // the first render; OnAfterRenderAsync checks for that.
            builder.AddComponentReferenceCapture(13, value => _storageApexChart = (ApexChart<StorageDashboardChartItem>)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // The legend sits centered under the pie and is shown even though there is only one
            // series.
            _storageDashboardChartOptions.Legend = new Legend()
            {
                Show = true,
                ShowForSingleSeries = true,
                Position = LegendPosition.Bottom,
                HorizontalAlign = Align.Center
            };
            // The JavaScript formatter returns an empty string, so tooltips show no y-value; each
            // slice label already carries the formatted size.
            _storageDashboardChartOptions.Tooltip = new Tooltip()
            {
                Enabled = true,
                Y = new TooltipY
                {
                    Formatter = "function(value) { return ''; }" // Format pour les y-values
                }
            };
        }

        protected override void OnParametersSet()
        {
            try
            {
                // Clearing first makes each parameter set replace the slices rather than append to
                // the previous ones.
                StorageDashboardChartItems.Clear();

                // Available space is always the first slice, in green. The label is concatenated
                // before lookup, so the localizer key is the whole string, for example "Available
                // (" plus the formatted size plus ")". IStringLocalizer returns the key itself
                // when no resource matches.
                StorageDashboardChartItems.Add(new StorageDashboardChartItem()
                {
                    Color = "#008000",
                    Value_B = ProductStorageStatusVM.AvailableDataSize_B,
                    Description = _localize["Available (" + SizeTools.GetFormatttedSize(ProductStorageStatusVM.AvailableDataSize_B) + ")"]
                });

                // Each dictionary entry adds one slice: its color comes from the data type, its
                // value is the byte count, and its label is the type description followed by the
                // formatted size.
                StorageDashboardChartItems.AddRange(ProductStorageStatusVM.BigDataType2ByteSizes.Select(
                    i => new StorageDashboardChartItem()
                    {
                        Color = i.Key.GetTypedBigDataColor(),
                        Value_B = i.Value,
                        Description = _localize[i.Key.GetDescription() + " (" + SizeTools.GetFormatttedSize(i.Value) + ")"]
                    }));
            }
            catch(Exception ex)
            {
                // A null ProductStorageStatusVM throws right after the clear and lands here,
                // leaving the chart with no slices.
                Console.WriteLine("Exception during setting product storage chart dashboard parameters error is : " + ex.Message);
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // This is null until the reference capture has run.
                if (_storageApexChart != null)
                {
                    // The series are refreshed only when the chart already holds a series.
                    if (_storageApexChart.Series.Count > 0)
                    {
                        await _storageApexChart.UpdateSeriesAsync(true);
                    }
                    // Options are pushed after every render, including the first.
                    await _storageApexChart.UpdateOptionsAsync(false, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during refreshing chart dashboard error is : " + ex.Message);
            }
        }
    }
}
