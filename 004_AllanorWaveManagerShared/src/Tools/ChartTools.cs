/*
 * Caps a chart series at MAX_CHART_POINTS_NUMBER points, which is 1080 unless reassigned. A series
 * at or under the cap is returned as the same object, unchanged. A longer series is downsampled
 * with MathTools.GetLargestTriangleThreeBuckets and rebuilt as a new DTO marked as aggregated.
 */
using Allanor.WaveManager.Shared.DTO.Records;

namespace Allanor.WaveManager.Shared.Tools;

public static class ChartTools
{
    public static int MAX_CHART_POINTS_NUMBER = 1080;


    public static int NOT_CONNECTED_THRESHOLD_RSSI_VALUE = -110;
    public static int NOT_CONNECTED_THRESHOLD_RSRP_VALUE = -125;
    public static int NOT_CONNECTED_THRESHOLD_RSRQ_VALUE = -20;
    public static int NOT_CONNECTED_THRESHOLD_SINR_VALUE = -10;

    public static ProductItemRecordSerieDTO GetUsefulProductItemRecordSerie(
        ProductItemRecordSerieDTO productItemRecordSerieDTO)
    {
        if (productItemRecordSerieDTO.Datas.Count() <= MAX_CHART_POINTS_NUMBER) return productItemRecordSerieDTO;

        // Each record becomes an (OLE Automation date, value) pair so time serves as the x axis.
        // Value.Value throws if any record's value is null, because no record is filtered out
        // first.
        var downsampledRecords = MathTools.GetLargestTriangleThreeBuckets(
            productItemRecordSerieDTO.Datas.Select(record =>
                    new Tuple<double, double>(record.DateTime_Utc.ToOADate(), record.Value.Value))
                .ToList(),
            MAX_CHART_POINTS_NUMBER);


        // Sampled values come back as doubles, are rounded to int and are sorted by time. For
        // example, 5,000 records come out as exactly 1,080 points, with the first and last records
        // always kept.
        return new ProductItemRecordSerieDTO
        {
            ProductId = productItemRecordSerieDTO.ProductId,
            ProductItemId = productItemRecordSerieDTO.ProductItemId,
            ProductItemType = productItemRecordSerieDTO.ProductItemType,
            ChartColor = productItemRecordSerieDTO.ChartColor,
            Datas = downsampledRecords.Select(downSampledRecord =>
                new ProductItemRecordDTO
                {
                    DateTime_Utc = DateTime.FromOADate(downSampledRecord.Item1),
                    Value = (int)Math.Round(downSampledRecord.Item2)
                }).OrderBy(record => record.DateTime_Utc).ToList(),
            IsDataAggregated = true
        };
    }
}
