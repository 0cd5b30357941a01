using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Data transfer object defining a web server set on a product.
/// </summary>
public class WebServerUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// Mode of the web server set on the product.
    /// In case of OnlyHttp, no HTTPS port is to be defined.
    /// </summary>
    public EWebServerMode? WebServerMode { get; set; } = EWebServerMode.OnlyHttp;
    /// <summary>
    /// HTTP port to be set on the product.
    /// Only port between 80 and 100 or between 3000 and 12000 are valid.
    /// In case it's filled, the web server must be in OnlyHTTP or BothHTTPAndHTTPS mode.
    /// The default value is 80.
    /// </summary>
    public int? HttpPort { get; set; } = 80;
    /// <summary>
    /// HTTPS port to be set on the product.
    /// Only port between 80 and 100 or between 3000 and 12000 are valid.
    /// In case it's filled, the web server must be in OnlyHTTPS or BothHTTPAndHTTPS mode.
    /// The default value is 443.
    /// </summary>
    public int? HttpsPort { get; set; } = 443;
}
