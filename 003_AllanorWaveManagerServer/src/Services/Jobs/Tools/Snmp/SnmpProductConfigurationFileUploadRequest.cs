/*
 * Request to upload a configuration file to a product: the reference configuration id, the file
 * bytes and a separately stated file size.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductConfigurationFileUploadRequest : SnmpRequest
{     
    public int ReferenceConfigurationId { get; set; }
    public byte[] ConfigurationFileData { get; set; }
    public int ConfigurationFileSize { get; set; }
}
