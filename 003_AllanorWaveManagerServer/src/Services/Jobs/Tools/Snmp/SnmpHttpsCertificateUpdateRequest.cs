/*
 * Passed to SetCertificate together with the certificate bytes; holds a flag to disable the HTTP
 * server and a Port value.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpHttpsCertificateUpdateRequest : SnmpRequest
{
    public bool DisableHttpServer { get; set; }
	public int Port { get; set; }
}
