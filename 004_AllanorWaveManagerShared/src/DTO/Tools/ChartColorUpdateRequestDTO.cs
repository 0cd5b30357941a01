/*
 * Pairs an item id with a nullable chart color to update.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools;

public class ChartColorUpdateRequestDTO
{
    public int Id { get; set; }

    public string? ChartColor { get; set; }
}
