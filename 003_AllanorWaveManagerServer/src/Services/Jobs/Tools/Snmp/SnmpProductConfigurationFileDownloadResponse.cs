/*
 * Result of downloading a product's configuration file: product identity, code and model, the raw
 * bytes and their hash, a success flag and an error message.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductConfigurationFileDownloadResponse
{
    public string? ProductId { get; set; }
    public int ProductCode { get; set; }
    public string? ProductModel { get; set; }
    /// <summary>
    /// Has no initializer, so it is null until assigned.
    /// </summary>
    public byte[] ConfigurationFileData { get; set; }
    public string? ConfigurationFileHashCode { get; set; }
    public bool IsDownloaded { get; set; }
    public string? ErrorMessge { get; set; }
}
