/*
 * Web server update payload: mode, HTTP and HTTPS ports and a URL for the HTTPS certificate, each
 * nullable and therefore optional.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class WebServerUpdateRequestData
    {
        #region Properties

        public EWebServerMode? WebServerMode {  get; set; }
        public int? HTTPPort { get; set; }
        public int? HTTPSPort { get; set; }
        public string? HTTPSCertificateURL { get; set; }
        #endregion
    }
}
