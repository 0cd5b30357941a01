namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for firmware update.
/// </summary>
public class FirmwareUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// Firmware unique id to be applied.
    /// </summary>
    public int FirmwareId { get; set; }
}
