/*
 * Pairs a function id with a chart color string.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools;

public class ChartColorFunctionRequestDTO
{
    public int Id { get; set; }
    public string ChartColor { get; set; }
}
