/*
 * Result of UploadConfigurationFile: product and reference configuration ids, a success flag and
 * an error message.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductConfigurationFileUploadResponse
{
    public string? ProductId { get; set; }
    public int ReferenceConfigurationId { get; set; }
    public bool IsUploaded{ get; set; }
    public string? ErrorMessge { get; set; }
}
