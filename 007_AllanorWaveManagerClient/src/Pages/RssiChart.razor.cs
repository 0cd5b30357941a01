/*
 * Holds the data for one RSSI chart and derives two views of its series list. DeductRssiRecords
 * flattens the points of every series, in list order, into RssiRecords. DeductTransitionRssiSeries
 * builds two-point series that join the last point of each series to the first point of the next.
 * Both methods read RssiSeries, which must be set before either is called, and both clear their
 * output first so repeated calls replace it.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using ApexCharts;


namespace Allanor.WaveManager.Client.Pages
{
    public class RssiChart
    {
        /// <summary>
        /// Appended to a series' ChartColor string to give the color of its transition segment.
        /// </summary>
        private const string RSSI_TRANSITION_OPACITY = "70";
        public ApexCharts.ApexChart<FunctionRecordDTO>? RssiApexChart { get; set; }
        public ApexCharts.ApexChartOptions<FunctionRecordDTO>? RssiApexChartOptions { get; set; }

        public List<FunctionRecordSerieDTO>? RssiSeries { get; set; }
        public List<FunctionRecordDTO> RssiRecords = new List<FunctionRecordDTO>();
        public List<FunctionRecordSerieDTO> TransitionRssiSeries = new List<FunctionRecordSerieDTO>();

        public string? ProductId { get; set; }
        public int FunctionId { get; set; }
        public string? BSsid { get; set; }
        public string? Color { get; set; }
        public string? Title { get; set; }

        public void DeductRssiRecords()
        {
            RssiRecords.Clear();

            foreach (var serie in RssiSeries!)
            {
                RssiRecords.AddRange(serie.Datas);
            }
        }

        public void DeductTransitionRssiSeries()
        {
            TransitionRssiSeries.Clear();

            foreach (var serie in RssiSeries!)
            {
                // IndexOf finds the first match, so a series object that appears twice in the list
                // is always paired with the series after its first position.
                var serieIndex = RssiSeries.IndexOf(serie);

                // The last series has no successor, so 3 series give at most 2 transitions.
                if (serieIndex < RssiSeries.Count - 1)
                {
                    var nextSerie = RssiSeries.ElementAt(serieIndex + 1);

                    // Pairs where either series is empty are skipped, since Last and First would
                    // throw on an empty list.
                    if (serie.Datas.Any() && nextSerie.Datas.Any())
                    {
                        TransitionRssiSeries!.Add(new FunctionRecordSerieDTO
                        {
                            ProductId = serie.ProductId,
                            FunctionId = serie.FunctionId,
                            ChartColor = serie.ChartColor + RSSI_TRANSITION_OPACITY,
                            Datas = new List<FunctionRecordDTO>
                            {
                                serie.Datas.Last(),
                                nextSerie.Datas.First()
                            }
                        });
                    }
                }
            }
        }
    }
}
