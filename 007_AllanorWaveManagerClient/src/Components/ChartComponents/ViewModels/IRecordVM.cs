/*
 * A timestamped value, which may be null, that belongs to a named chart series with its own color.
 */
namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public interface IRecordVM
{
    DateTime DateTime_Utc { get; }
    string SerieIdentifier { get; }
    string SerieChartColor { get; }
    decimal? Value { get; }
}
