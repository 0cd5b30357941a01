/*
 * Implements the client manager contract for a local installation. Licensing and MQTT client calls
 * return results built in place, without contacting anything. File operations map object keys onto
 * files under a "Data" folder beside the application. Upload, download and delete all resolve keys
 * through GetStorageFilePath, which rejects any key that resolves outside that folder, and upload
 * also creates missing directories first. Presigned URLs are plain links back to the local file
 * management route. Auto discovery sends one SNMP association request per router concurrently and
 * gathers the per-router results in a shared thread-safe bag.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.Licenses;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Remote;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using static Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Remote.SnmpEngine;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices
{
    public class LocalClientManagerInterface : IClientManagerInterface
    {
        public const string LOCAL_FILE_MANAGEMENT_API_ROUTE = "api/LocalFileManagement";
        public const string LOCAL_FILE_MANAGEMENT_API_METHOD_ROUTE = "File";
        public const string LOCAL_FILE_STORAGE_PATH = "Data";
        public static int IPADRESS_UPDATE_RETRY_DELAY_S = 2;
        /// <summary>
        /// Returned by GetClientId and sent as the client id in every SNMP association request.
        /// </summary>
        private const string LOCAL_MQTT_CLIENT_ID = "allanor_wm_service";
        private readonly ILogger<LocalClientManagerInterface> _logger;
        private readonly IWebHostEnvironment _environment;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IServiceProvider _rootServiceProvider;
        private readonly IConfiguration _configuration;

        public LocalClientManagerInterface(ILogger<LocalClientManagerInterface> logger, IWebHostEnvironment environment, IHttpContextAccessor httpContextAccessor, IServiceProvider serviceProvider, IConfiguration configuration)
        {
            _logger = logger;
            _environment = environment;
            _httpContextAccessor = httpContextAccessor;
            _rootServiceProvider = serviceProvider;
            _configuration = configuration;
        }

        public string GetClientId()
        {
            return LOCAL_MQTT_CLIENT_ID;
        }

        public async Task<MqttClientConnectionData> GetMqttClientConnectionDataAsync()
        {
            return new MqttClientConnectionData();
        }

        #region mqtt clients

        public async Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<string> mqttClientItems)
        {
            return new List<MqttClientAssociationResponse>();
        }

        public async Task<List<MqttClientDisassociationResponse>> DisassociateMqttClientsAsync(List<string> mqttClientItems)
        {
            // Reports each given id as disassociated without checking it; an empty list gives an
            // empty result, and duplicate ids stay as separate entries.
            return mqttClientItems.Select(mc => new MqttClientDisassociationResponse { Id = mc, IsDisassociated = true }).ToList();
        }

        #endregion

        #region license

        public async Task<LicenseActivationResponse> ActivateLicenseAsync(string licenseCode)
        {
            return new LicenseActivationResponse() { IsActivated = false, ErrorMessage = "Not supported by the local version" };
        }

        #endregion

        #region device modules

        public async Task<List<MqttClientUpdateResponse>> ActivateMqttClientsAsync(List<string> mqttClientItems, int statusInterval)
        {
            return new List<MqttClientUpdateResponse>();
        }

        public async Task<List<MqttClientUpdateResponse>> DeactivateMqttClientsAsync(List<string> mqttClientItems)
        {
            return new List<MqttClientUpdateResponse>();
        }

        #endregion

        #region local file storage

        /// <summary>
        /// Builds an unsigned URL pointing at the local file management route; the operation's
        /// description becomes one path segment.
        /// </summary>
        public async Task<PresignedURLGenerationResponse> GetPresignedUrlAsync(string objectKey, EFileSharingOperation fileSharingOperation, string contentType, int expiresIn_S, string? localPresignedUrlOrigin = null)
        {
            PresignedURLGenerationResponse result = new PresignedURLGenerationResponse() { ObjectKey = objectKey };
            try
            {
                // Without an origin no absolute URL can be built, so a null or empty origin is
                // reported in the result instead of being thrown.
                if (string.IsNullOrEmpty(localPresignedUrlOrigin))
                {
                    result.IsGenerated = false;
                    result.ErrorMessage = $"An error occurred while generating the pre-signed URL, error  : cannot use an empty server connection parameter";
                    return result;
                }
                string localPresigedUrl = $"{localPresignedUrlOrigin}/{LOCAL_FILE_MANAGEMENT_API_ROUTE}/{fileSharingOperation.GetDescription()}/{objectKey}";
                result.IsGenerated = true;
                result.PresignedURL = localPresigedUrl;
            }
            catch (Exception ex)
            {
                result.IsGenerated = false;
                result.ErrorMessage = $"An error occurred while generating the pre-signed URL, error : " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Replaces any existing file at the key. Failures, including keys outside the storage
        /// folder, come back as IsUploaded false with the exception message rather than being
        /// thrown.
        /// </summary>
        public async Task<FileUploadResponse> UploadFileAsync(byte[] content, string objectKey, string contentType, int? expiresIn_S)
        {
            FileUploadResponse fileUploadResponse = new FileUploadResponse() { ObjectKey = objectKey };
            try
            {
                // PrepareFilePath must run before the write so that nested keys have their parent
                // folders.
                var url = PrepareFilePath(objectKey);

                if (File.Exists(url))
                {
                    File.Delete(url);
                }

                await File.WriteAllBytesAsync(url, content);
                _logger.LogInformation($"File uploaded successfully!");
                fileUploadResponse.IsUploaded = true;
            }
            catch (Exception ex)
            {
                fileUploadResponse.IsUploaded = false;
                fileUploadResponse.ErrorMessage = $"An error occurred while uploading the file, error : " + ex.Message;
            }
            return fileUploadResponse;
        }

        /// <summary>
        /// A missing file and a failed read both give IsDownloaded false; only the error message
        /// tells them apart.
        /// </summary>
        public async Task<FileDownloadResponse> DownloadFileAsync(string objectKey, string? contentType, int? expiresIn_S)
        {
            FileDownloadResponse fileDownloadResponse = new FileDownloadResponse() { ObjectKey = objectKey };
            try
            {
                var url = GetStorageFilePath(objectKey);
                if (File.Exists(url))
                {
                    // Set before the read; if the read throws, the catch resets it to false.
                    fileDownloadResponse.IsDownloaded = true;
                    fileDownloadResponse.Data = await File.ReadAllBytesAsync(url);
                }
                else
                {
                    fileDownloadResponse.IsDownloaded = false;
                    fileDownloadResponse.ErrorMessage = $"Failed to download file data";
                }
            }
            catch (Exception ex)
            {
                fileDownloadResponse.IsDownloaded = false;
                fileDownloadResponse.ErrorMessage = $"An error occurred during downloading file data, error: " + ex.Message;
            }
            return fileDownloadResponse;
        }

        /// <summary>
        /// Resolves and checks the key, then creates its parent folder tree. For example,
        /// "reports/x/a.bin" gets Data/reports/x created before the file is written there.
        /// </summary>
        private string PrepareFilePath(string objectKey)
        {
            // Combine the base directory with the relative path
            string fullPath = GetStorageFilePath(objectKey);

            // Get the directory part of the full path
            string directoryPath = Path.GetDirectoryName(fullPath);

            // Create the directory if it doesn't exist
            if (!Directory.Exists(directoryPath))
            {
                // Creates every missing intermediate level, not just the last folder.
                Directory.CreateDirectory(directoryPath);
            }

            return fullPath;
        }

        /// <summary>
        /// Resolves the key against &lt;app base&gt;/Data after normalising "." and "..", then
        /// requires the result to lie inside that folder. Example: "sub/../f.bin" resolves to
        /// Data/f.bin and passes, while "../x.bin" resolves beside Data and throws. A rooted key
        /// replaces the base in Path.Combine and is rejected the same way. Callers turn the
        /// exception into a failed response.
        /// </summary>
        private static string GetStorageFilePath(string objectKey)
        {
            string basePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, LOCAL_FILE_STORAGE_PATH));
            string fullPath = Path.GetFullPath(Path.Combine(basePath, objectKey));
            // The trailing separator stops a sibling such as "DataOld" from matching the prefix.
            // It also means an empty key or ".", which resolve to the folder itself, are rejected.
            string basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            // The comparison is ordinal, so the casing must match the base path exactly.
            if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("The object key does not refer to a file inside the file storage folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Runs synchronously and wraps its result in a completed task. A missing file counts as
        /// not deleted rather than as an error.
        /// </summary>
        public Task<FileDeletionResponse> DeleteFileAsync(string objectKey)
        {
            FileDeletionResponse result = new FileDeletionResponse() { ObjectKey = objectKey };
            try
            {
                var url = GetStorageFilePath(objectKey);
                if (File.Exists(url))
                {
                    File.Delete(url);
                    result.IsDeleted = true;

                }
                else
                {
                    result.IsDeleted = false;
                    result.ErrorMessage = "The file does not exist.";
                }
            }
            catch (Exception ex)
            {
                result.IsDeleted = false;
                result.ErrorMessage = $"An error occurred while deleting the file, error : " + ex.Message;
            }
            return Task.FromResult(result);
        }
        #endregion

        #region auto discovery

        /// <summary>
        /// Associates each discovered router over SNMP, using request settings derived from the
        /// discovery setting, and returns one response per router in the normal flow. If the client
        /// id is empty, no requests are sent and the returned list is empty.
        /// </summary>
        public async Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<DiscoveredProduct> routers, DiscoverySetting setting)
        {
            string errorMessage = string.Empty;
            ConcurrentBag<MqttClientAssociationResponse> responses = new();
            // Runs outside the try, so an exception while building the settings reaches the caller
            // instead of being turned into responses.
            SnmpRequestSetting snmpRequestSetting = SnmpRequestSettingFactory.GetSnmpRequestSetting(setting);

            try
            {
                if (string.IsNullOrEmpty(GetClientId()))
                {
                    errorMessage = $"Cannot associate mqtt clients, error: unknown mqtt client id";
                }
                else
                {
                    // All routers are processed concurrently, hence the ConcurrentBag. WhenAll
                    // waits for every task and then rethrows the first failure, for example a
                    // FormatException from parsing a bad router address.
                    await Task.WhenAll(routers.Select(async router => { await SendAssociationSnmpRequestAndProcessResponse(router, snmpRequestSetting, responses); }));
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"An error occurred during associating local mqtt client, error: " + ex.Message;
                _logger.LogError(errorMessage);
                // Fills in a failure for every router whose serial number has no response yet.
                // Example: with three routers where one has an unparsable address, the other two
                // keep their own results and the third gets this error message.
                foreach (DiscoveredProduct router in routers)
                {
                    if (!responses.Any(r => r.SerialNumber == router.SerialNumber))
                    {
                        responses.Add(new MqttClientAssociationResponse { SerialNumber = router.SerialNumber, IsAssociated = false, ErrorMessage = errorMessage });
                    }
                }
            }
            // The bag gives no ordering guarantee, so the results may not follow the input order.
            return responses.ToList();
        }

        private async Task SendAssociationSnmpRequestAndProcessResponse(DiscoveredProduct router, SnmpRequestSetting snmpRequestSetting, ConcurrentBag<MqttClientAssociationResponse> responses)
        {
            // IPAddress.Parse throws on a malformed address string; the exception escapes this
            // method and is handled by the caller's catch.
            SnmpResponse result = await SendAssociationSnmpRequest(IPAddress.Parse(router.IPAddress), snmpRequestSetting, GetClientId(), router.ListeningInterfaceIPAddress, router.BrokerPort);
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                _logger.LogWarning(result.ErrorMessage);
                responses.Add(new MqttClientAssociationResponse { Id = router.Id, SerialNumber = router.SerialNumber, Code = router.Code, IsAssociated = false, ErrorMessage = result.ErrorMessage });
            }
            else if (result.Variables.Count > 0 && result.Variables[0].Data.ToString() == "2")
            {
                responses.Add(new MqttClientAssociationResponse { Id = router.Id, SerialNumber = router.SerialNumber, Code = router.Code, IsAssociated = true, ErrorMessage = "" });
            }
            else
            {
                string errorMessage = $"Cannot associate local mqtt client with IP {router.IPAddress}, SNMP request failed";
                _logger.LogWarning(errorMessage);
                // Unlike the other branches, this response carries only the serial number, with no
                // Id or Code.
                responses.Add(new MqttClientAssociationResponse { SerialNumber = router.SerialNumber, IsAssociated = false, ErrorMessage = errorMessage });
            }
        }
        #endregion
    }
}
