/*
 * Holds the chart state for one trace and derives the flat record list, the connecting transition
 * series and the value range from its Series. Series must be assigned before any Deduct method
 * runs.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using ApexCharts;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class TraceChart
{
    public ApexChart<IRecordVM> ApexChart { get; set; }
    public ApexChartOptions<IRecordVM> ApexChartOptions { get; set; }
    
    public List<IRecordSerieVM> Series { get; set; }
    public List<IRecordSerieVM> TransitionSeries = new();
    public List<IRecordVM> Records = new();
    public string ProductId { get; set; }
    public int ItemId { get; set; }
    public string ChartColor { get; set; }
    public string Title { get; set; }
    public bool IsDataAggregated { get; set; }
    
    public decimal MinimumValue { get; set; }
    public decimal MaximumValue { get; set; }

    public void DeductRecords()
    {
        // Clearing first lets the method be rerun after Series changes without duplicating
        // records.
        Records.Clear();
        foreach (IRecordSerieVM recordSerieVM in Series)
        {
            Records.AddRange(recordSerieVM.Datas);
        }
    }

    public void DeductTransitionSeries()
    {
        TransitionSeries.Clear();
        foreach (IRecordSerieVM recordSerieVM in Series)
        {
            int indexOfRecordSerieVM = Series.IndexOf(recordSerieVM);
            if (indexOfRecordSerieVM < Series.Count - 1)
            {
                IRecordSerieVM nextRecordSerieVM = Series.ElementAt(indexOfRecordSerieVM + 1);
                // A transition links a serie to the first record of the next one, and only when
                // both have data; for series A, B and C with B empty, no transition is added.
                if (recordSerieVM.Datas.Any() && nextRecordSerieVM.Datas.Any())
                {
                    TransitionSeries.Add(recordSerieVM.GetTransitionSerie(nextRecordSerieVM.Datas.First()));
                }
            }
        }
    }

    public void DeductMinimimMaximum()
    {
        // Min and Max throw on an empty Series, so at least one serie is required.
        MinimumValue = Series.Select(r => r.GetOffsetMinimumMaximumValues().Item1).Min();
        MaximumValue = Series.Select(r => r.GetOffsetMinimumMaximumValues().Item2).Max();
    }

}
