/*
 * Defines the members that the chart series view models share. It adds default members, reachable
 * only through an interface reference: a description and a split of one series into runs of
 * consecutive records that share a series identifier.
 */
using Allanor.WaveManager.Shared.Enums;
using BlazorDownloadFile;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public interface IRecordSerieVM
{
    public List<IRecordVM> Datas { get; set; }
    /// <summary>
    /// Falls back to ProductId when Datas is null or empty.
    /// </summary>
    public string Description => Datas?.FirstOrDefault()?.SerieIdentifier ?? ProductId;

    public string ProductId { get; set; }
    public int ProductItemId { get; set; }
    public EProductItemType ProductItemType { get; set; }
    public string ChartColor { get; set; }
    public bool IsDataAggregated { get; set; }

    public IRecordSerieVM GetDefaultSerie();
    public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM);
    public (decimal min, decimal max) GetOffsetMinimumMaximumValues();

    public List<IRecordSerieVM> GetSeriesGroupedBySerieIdentifier()
    {
        List<IRecordSerieVM> series = new List<IRecordSerieVM>();
        string serieIdentifier = string.Empty;
        IRecordSerieVM serie = null;

        foreach (IRecordVM recordVM in Datas)
        {
            // A new series starts at each change of identifier, so records with the same
            // identifier that are not adjacent land in separate series; the null check makes the
            // first record open one.
            if (serie == null || serieIdentifier != recordVM.SerieIdentifier)
            {
                serie = GetDefaultSerie();
                series.Add(serie);
                serie.ProductId = ProductId;
                serie.ProductItemId = ProductItemId;
                // The colour comes from the record, not from this series' ChartColor.
                serie.ChartColor = recordVM.SerieChartColor;
                serieIdentifier = recordVM.SerieIdentifier;
            }

            serie.Datas.Add(recordVM);
        }

        return series;
    }
}
