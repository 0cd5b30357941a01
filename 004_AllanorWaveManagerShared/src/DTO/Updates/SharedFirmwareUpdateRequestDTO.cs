using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a firmware updates to apply with the same value for the set of products.
/// </summary>
public class SharedFirmwareUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on the firmware
    /// </summary>
    public FirmwareUpdateRequestDTO Data { get; set; }

    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing; the firmware id is read by whoever consumes the
        // request.
        return Data;
    }
}
