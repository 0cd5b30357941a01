using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a web server mode update to apply with the same value for the set of products.
/// </summary>
public class SharedWebServerUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on the web server mode.
    /// </summary>
    public WebServerUpdateRequestDTO Data { get; set; }

    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing; its port defaults apply only when Data itself was
        // sent.
        return Data;
    }
}
