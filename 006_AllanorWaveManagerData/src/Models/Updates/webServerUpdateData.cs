/*
 * Requested web server settings: mode, HTTP and HTTPS ports and the object key of the HTTPS
 * certificate, each of which can be null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Updates;
public class WebServerUpdateData
{
	#region Properties

	public EWebServerMode? WebServerMode { get; set; }
	public int? HttpPort { get; set; }
	public int? HttpsPort { get; set; }
	public string HttpsCertificateObjectKey { get; set; }

	#endregion
}
