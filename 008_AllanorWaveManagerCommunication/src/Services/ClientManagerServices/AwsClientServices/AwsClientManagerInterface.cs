/*
 * Acts as the client for a remote management HTTP API that links MQTT devices to this client id,
 * activates and deactivates their certificates, activates license codes, fetches MQTT connection
 * data, and moves files through presigned URLs. The client id and API key are read once in the
 * constructor and shared by every call. Each API call builds an Aws-prefixed request object,
 * serializes it to JSON, sends it through a new HttpClient from GetHttpClientWithApiKey, parses
 * the reply with TryDeserialize, and maps it into a provider-neutral response type. Exceptions
 * from these calls are caught and logged rather than thrown. List methods fall back to one failed
 * entry per input carrying a shared error message, while single-result methods return a response
 * flagged as failed, or null. Upload and download first obtain a presigned URL through
 * GetPresignedUrlAsync, then transfer the bytes with a plain HttpClient that carries no API key.
 */
using Allanor.WaveManager.Communication.Data.Licenses;
using Allanor.WaveManager.Communication.Data.Licenses.Aws;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Data.Provisioning.Aws;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Extensions;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Net.Http.Headers;
using Allanor.WaveManager.Communication.Data.FileSharing.Aws;
using Allanor.WaveManager.Communication.Data.FileSharing;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.AwsClientServices
{
    /// <summary>
    /// Implements IClientManagerInterface against the management API. Every provisioning and
    /// license method checks that the client id is non-empty before sending anything; the file
    /// methods do not check it.
    /// </summary>
    public class AwsClientManagerInterface : IClientManagerInterface
    {
        public const string ClientIdParameter = "ClientId";
        public const string ClientKeyParameter = "ClientKey";
        /// <summary>
        /// Used by UploadFileAsync and DownloadFileAsync when the caller passes a null content
        /// type.
        /// </summary>
        private const string DEFAULT_FILE_CONTENT_TYPE = "application/octet-stream";
        /// <summary>
        /// Used when the caller passes a null expiry; it is sent as ExpiresIn_S in the presigned
        /// URL request.
        /// </summary>
        private const int DEFAULT_FILE_EXPIRATION_S = 60;
        /// <summary>
        /// Captured once at construction, so a change to the launch settings afterwards is not seen
        /// by this instance. A null or empty value makes every provisioning method stop with an
        /// "unknown mqtt client id" message.
        /// </summary>
        private readonly string _clientId;
        /// <summary>
        /// Sent in the x-api-key header of every management API request built by
        /// GetHttpClientWithApiKey.
        /// </summary>
        private readonly string _httpApiKey;
        private readonly ILogger<AwsClientManagerInterface> _logger;

        public AwsClientManagerInterface(ILogger<AwsClientManagerInterface> logger)
        {
            // Both values come from static launch settings, so the only constructor dependency is
            // the logger.
            _clientId = LaunchSettingService.GetClientId();
            _httpApiKey = LaunchSettingService.GetClientKey();
            _logger = logger;
        }

        public string GetClientId()
        {
            return _clientId;
        }

        /// <summary>
        /// Returns null in three cases: the client id is empty, an exception escapes the fetch, or
        /// FetchAwsMqttClientConnectionDataAsync itself returns null. Callers cannot tell these
        /// cases apart except through the log.
        /// </summary>
        public async Task<MqttClientConnectionData?> GetMqttClientConnectionDataAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    _logger.LogWarning("Failed to get aws mqtt connection data, error: unknown mqtt client id");
                    return null;
                }
                // The fetch may fall back to activating the client when the server reports it as
                // not associated or not registered.
                return await FetchAwsMqttClientConnectionDataAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during getting aws mqtt connection data, error :" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Links the given serial numbers to this client id. The per-item results come from the
        /// server only when its overall status is OK. In every other path, one entry per input
        /// serial number is returned with IsAssociated false and the shared error message.
        /// </summary>
        public async Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<string> serialNumbers)
        {
            // Collects the reason for the fallback result. A reply that fails to parse leaves it
            // empty, so the fallback entries then carry an empty ErrorMessage and the reason
            // appears only in the log.
            string globalErrorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    globalErrorMessage = "Cannot associate mqtt clients, error: unknown mqtt client id";
                }
                else
                {
                    // AssociatedId ties the serial numbers to this client; the same id is compared
                    // against each item's AssociatedId below.
                    AwsMqttClientAssociationRequest request = new AwsMqttClientAssociationRequest()
                    {
                        AssociatedId = _clientId,
                        SerialNumbers = serialNumbers,
                    };
                    string body = JsonSerializer.Serialize(request);
                    // Sent as a PUT with a UTF-8 JSON body on a new client that carries the API
                    // key. A non-success HTTP status is handled below, while network failures
                    // surface as exceptions caught at the end.
                    HttpResponseMessage response = await GetHttpClientWithApiKey().PutAsync("https://management-api.example/device/associate", new StringContent(body, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        // TryDeserialize yields a success flag, the parsed object and an error
                        // text; the object is cast to the concrete type only after success is
                        // checked.
                        var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientAssociationResponse>();
                        if (success)
                        {
                            AwsMqttClientAssociationResponse awsResponse = (AwsMqttClientAssociationResponse)data;
                            // The overall status gates the per-item mapping. With any other
                            // overall status, the individual item results are discarded and the
                            // server's top-level Message is reported for every serial number.
                            if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                            {
                                // The output follows the server's AssociationResponses list, so
                                // its count and order match the reply rather than the input
                                // serialNumbers.
                                return awsResponse.AssociationResponses.Select(associationResponse => new MqttClientAssociationResponse()
                                {
                                    CertificateStatus = associationResponse.CertificateStatus,
                                    Code = associationResponse.Code,
                                    FreeServiceExpirationDatetime_Utc = associationResponse.FreeServiceExpirationDatetime_UTC,
                                    Id = associationResponse.Id,
                                    IsAssociated = associationResponse.StatusCode == EAwsProvisioningOperationState.OK || (associationResponse.StatusCode == EAwsProvisioningOperationState.AlreadyAssociated && associationResponse.AssociatedId == _clientId),
                                    SerialNumber = associationResponse.SerialNumber,
                                    ErrorMessage = associationResponse.Message
                                }).ToList();
                            }
                            else
                            {
                                globalErrorMessage = "Cannot associate mqtt clients, error: " + awsResponse.Message;
                                _logger.LogWarning(globalErrorMessage);
                            }
                        }
                        else
                        {
                            _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing association response, error is : {err}");
                        }
                    }
                    else
                    {
                        globalErrorMessage = $"Cannot send the mqtt client association request, HTT error code: {response.StatusCode}";
                        _logger.LogWarning(globalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                globalErrorMessage = "An error occurred during associating aws mqtt client, error: " + ex.Message;
                _logger.LogError(globalErrorMessage);
            }
            // Fallback path shared by an empty client id, a non-OK overall status, a parse
            // failure, a non-success HTTP status and an exception. For input ["S1","S2"], it
            // yields two entries, each with IsAssociated false and the same ErrorMessage.
            return serialNumbers.Select(serialNumber => new MqttClientAssociationResponse()
            {
                SerialNumber = serialNumber,
                IsAssociated = false,
                ErrorMessage = globalErrorMessage
            }).ToList();
        }

        /// <summary>
        /// Unlinks the given device ids from this client id, following the same result and fallback
        /// rules as AssociateMqttClientsAsync but keyed by id instead of serial number.
        /// </summary>
        public async Task<List<MqttClientDisassociationResponse>> DisassociateMqttClientsAsync(List<string> ids)
        {
            string globalErrorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    globalErrorMessage = "Cannot disassociate mqtt clients, error: unknown mqtt client id";
                }
                else
                {
                    AwsMqttClientDisassociationRequest request = new AwsMqttClientDisassociationRequest()
                    {
                        AssociatedId = _clientId,
                        Ids = ids,
                    };
                    string body = JsonSerializer.Serialize(request);
                    // PUT with a JSON body naming this client as AssociatedId together with the
                    // ids to release.
                    HttpResponseMessage response = await GetHttpClientWithApiKey().PutAsync("https://management-api.example/device/disassociate", new StringContent(body, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientDisassociationResponse>();
                        if (success)
                        {
                            AwsMqttClientDisassociationResponse awsResponse = (AwsMqttClientDisassociationResponse)data;
                            if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                            {
                                // An id that the server reports as NotAssociated counts as
                                // disassociated, so repeating a disassociation for the same ids
                                // still reports success.
                                return awsResponse.DisassociationResponses.Select(disassociationResponse => new MqttClientDisassociationResponse()
                                {
                                    Id = disassociationResponse.Id,
                                    IsDisassociated = disassociationResponse.StatusCode == EAwsProvisioningOperationState.OK || disassociationResponse.StatusCode == EAwsProvisioningOperationState.NotAssociated,
                                    ErrorMessage = disassociationResponse.Message
                                }).ToList();
                            }
                            else
                            {
                                globalErrorMessage = "Cannot associate mqtt clients, error: " + awsResponse.Message;
                                _logger.LogWarning(globalErrorMessage);
                            }
                        }
                        else
                        {
                            _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing disassociation response, error is : {err}");
                        }
                    }
                    else
                    {
                        globalErrorMessage = $"Cannot send the mqtt client disaassociation request, HTT error code: {response.StatusCode}";
                        _logger.LogWarning(globalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                globalErrorMessage = "An error occurred during disaassociating aws mqtt client, error: " + ex.Message;
                _logger.LogError(globalErrorMessage);
            }
            // One failed entry per input id, used whenever the per-item mapping above is not
            // reached.
            return ids.Select(id => new MqttClientDisassociationResponse()
            {
                Id = id,
                IsDisassociated = false,
                ErrorMessage = globalErrorMessage
            }).ToList();
        }

        /// <summary>
        /// Activates a single license code for this client. Unlike the device methods, no overall
        /// status gates the result: any parsed reply is mapped directly.
        /// </summary>
        public async Task<LicenseActivationResponse> ActivateLicenseAsync(string licenseCode)
        {
            string globalErrorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    globalErrorMessage = "Cannot activate license, error: unknown mqtt client id";
                }
                else
                {
                    AwsLicenseActivationRequest request = new AwsLicenseActivationRequest()
                    {
                        Code = licenseCode,
                        AssociatedId = _clientId,
                    };
                    string body = JsonSerializer.Serialize(request);
                    // PUT with the license code and this client id as AssociatedId.
                    HttpResponseMessage response = await GetHttpClientWithApiKey().PutAsync("https://management-api.example/license/activate", new StringContent(body, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsLicenseActivationResponse>();
                        if (success)
                        {
                            AwsLicenseActivationResponse awsResponse = (AwsLicenseActivationResponse)data;
                            // IsActivated is true only for EAwsLicenseActivationState.OK. The
                            // server's Message is copied even on success, so ErrorMessage may be
                            // non-empty for an activated license.
                            return new LicenseActivationResponse()
                            {
                                Code = awsResponse.Code,
                                IsActivated = awsResponse.StatusCode == EAwsLicenseActivationState.OK,
                                TokenNumber = awsResponse.TokenNumber,
                                ActivationDateTime_UTC = awsResponse.ActivationDateTime_UTC,
                                ErrorMessage = awsResponse.Message
                            };
                        }
                        else
                        {
                            _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing license activation response, error is : {err}");
                        }
                    }
                    else
                    {
                        globalErrorMessage = $"Cannot send the license activation request, HTT error code: {response.StatusCode}";
                        _logger.LogWarning(globalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                globalErrorMessage = "An error occurred during aws license activation, error: " + ex.Message;
                _logger.LogError(globalErrorMessage);
            }
            // The fallback echoes the caller's license code, because no server reply supplied one.
            // A parse failure reaches here with an empty ErrorMessage.
            return new LicenseActivationResponse()
            {
                Code = licenseCode,
                IsActivated = false,
                ErrorMessage = globalErrorMessage,
            };
        }

        /// <summary>
        /// Activates certificates for the given device ids. statusInterval is passed through to the
        /// server unchanged and is not checked here.
        /// </summary>
        public async Task<List<MqttClientUpdateResponse>> ActivateMqttClientsAsync(List<string> ids, int statusInterval)
        {
            string globalErrorMessage = string.Empty;
            try
            {
                // The request body below carries only ids and the interval, but an empty client id
                // still stops the call.
                if (string.IsNullOrEmpty(_clientId))
                {
                    globalErrorMessage = "Cannot activate mqtt clients, error: unknown mqtt client id";
                }
                else
                {
                    AwsMqttClientCertificateActivationRequest request = new AwsMqttClientCertificateActivationRequest()
                    {
                        Ids = ids,
                        StatusInterval = statusInterval
                    };
                    string body = JsonSerializer.Serialize(request);
                    // PUT to the certificate activation endpoint.
                    HttpResponseMessage response = await GetHttpClientWithApiKey().PutAsync("https://management-api.example/device/certificate/activate", new StringContent(body, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientUpdateResponse>();
                        if (success)
                        {
                            AwsMqttClientUpdateResponse awsResponse = (AwsMqttClientUpdateResponse)data;
                            if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                            {
                                // An id whose certificate the server reports as already activated
                                // counts as updated. For example, one item with OK and one with
                                // LicenseAleadyActivated both give IsUpdated true.
                                return awsResponse.Responses.Select(response => new MqttClientUpdateResponse()
                                {
                                    Id = response.Id,
                                    IsUpdated = response.StatusCode == EAwsProvisioningOperationState.OK || response.StatusCode == EAwsProvisioningOperationState.LicenseAleadyActivated,
                                    ErrorMessage = response.Message
                                }).ToList();
                            }
                            else
                            {
                                globalErrorMessage = "Cannot activate mqtt clients, error: " + awsResponse.Message;
                                _logger.LogWarning(globalErrorMessage);
                            }
                        }
                        else
                        {
                            _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing activation response, error is : {err}");
                        }
                    }
                    else
                    {
                        globalErrorMessage = $"Cannot send the mqtt client activation request, HTT error code: {response.StatusCode}";
                        _logger.LogWarning(globalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                globalErrorMessage = "An error occurred during activation aws mqtt client, error: " + ex.Message;
                _logger.LogError(globalErrorMessage);
            }
            // One failed entry per input id when the per-item mapping is not reached.
            return ids.Select(id => new MqttClientUpdateResponse()
            {
                Id = id,
                IsUpdated = false,
                ErrorMessage = globalErrorMessage
            }).ToList();
        }

        /// <summary>
        /// Mirror of ActivateMqttClientsAsync that deactivates certificates. It sends only the ids,
        /// and an item already deactivated counts as updated.
        /// </summary>
        public async Task<List<MqttClientUpdateResponse>> DeactivateMqttClientsAsync(List<string> ids)
        {
            string globalErrorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_clientId))
                {
                    globalErrorMessage = "Cannot deactivate mqtt clients, error: unknown mqtt client id";
                }
                else
                {
                    AwsMqttClientUpdateRequest request = new AwsMqttClientUpdateRequest()
                    {
                        Ids = ids,
                    };
                    string body = JsonSerializer.Serialize(request);
                    // PUT to the certificate deactivation endpoint. The reply is parsed into the
                    // same update response type used for activation.
                    HttpResponseMessage response = await GetHttpClientWithApiKey().PutAsync("https://management-api.example/device/certificate/deactivate", new StringContent(body, Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientUpdateResponse>();
                        if (success)
                        {
                            AwsMqttClientUpdateResponse awsResponse = (AwsMqttClientUpdateResponse)data;
                            if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                            {
                                // Per-item success is OK or LicenseAleadyDeactivated; any other
                                // item status keeps the server's message with IsUpdated false.
                                return awsResponse.Responses.Select(response => new MqttClientUpdateResponse()
                                {
                                    Id = response.Id,
                                    IsUpdated = response.StatusCode == EAwsProvisioningOperationState.OK || response.StatusCode == EAwsProvisioningOperationState.LicenseAleadyDeactivated,
                                    ErrorMessage = response.Message
                                }).ToList();
                            }
                            else
                            {
                                globalErrorMessage = "Cannot activate mqtt clients, error: " + awsResponse.Message;
                                _logger.LogWarning(globalErrorMessage);
                            }
                        }
                        else
                        {
                            _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing deactivation response, error is : {err}");
                        }
                    }
                    else
                    {
                        globalErrorMessage = $"Cannot send the mqtt client deactivation request, HTT error code: {response.StatusCode}";
                        _logger.LogWarning(globalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                globalErrorMessage = "An error occurred during deactivation aws mqtt client, error: " + ex.Message;
                _logger.LogError(globalErrorMessage);
            }
            // One failed entry per input id when the per-item mapping is not reached.
            return ids.Select(id => new MqttClientUpdateResponse()
            {
                Id = id,
                IsUpdated = false,
                ErrorMessage = globalErrorMessage
            }).ToList();
        }

        /// <summary>
        /// Asks the management API for a presigned URL for one object key and operation. The result
        /// always carries ObjectKey. IsGenerated is set to true only when the reply parses and its
        /// status is EAwsFileSharingOperationState.OK.
        /// </summary>
        public async Task<PresignedURLGenerationResponse> GetPresignedUrlAsync(string objectKey, EFileSharingOperation fileSharingOperation, string contentType, int expiresIn_S, string? localPresignedUrlOrigin = null)
        {
            PresignedURLGenerationResponse presignedUrlGenerationResponse = new PresignedURLGenerationResponse()
            {
                ObjectKey = objectKey
            };
            try
            {
                // The operation enum is sent as its description text. The request object converts
                // itself into query parameters for the GET below.
                AwsPresignedURLGenerationRequest request = new AwsPresignedURLGenerationRequest()
                {
                    OperationType = fileSharingOperation.GetDescription(),
                    ObjectKey = objectKey,
                    ContentType = contentType,
                    ExpiresIn_S = expiresIn_S,
                };
                // GET, so all inputs travel in the query string rather than in a body.
                HttpResponseMessage response = await GetHttpClientWithApiKey().GetAsync($"https://management-api.example/file/presignedurl?{request.GetURLParameters()}");
                if (response.IsSuccessStatusCode)
                {
                    var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsPresignedURLGenerationResponse>();
                    if (success)
                    {
                        AwsPresignedURLGenerationResponse awsResponse = (AwsPresignedURLGenerationResponse)data;
                        if (awsResponse.StatusCode == EAwsFileSharingOperationState.OK)
                        {
                            presignedUrlGenerationResponse.IsGenerated = true;
                            presignedUrlGenerationResponse.PresignedURL = awsResponse.PresignedURL;
                        }
                        else
                        {
                            // A parsed reply with a non-OK status reports the server's message as
                            // the error.
                            presignedUrlGenerationResponse!.IsGenerated = false;
                            presignedUrlGenerationResponse.ErrorMessage = awsResponse.Message;
                        }
                    }
                    else
                    {
                        // On a parse failure, only the log records the problem: IsGenerated and
                        // ErrorMessage keep the values they had at construction.
                        _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing presigned url generation response, error is : {err}");
                    }
                }
                else
                {
                    presignedUrlGenerationResponse!.IsGenerated = false;
                    presignedUrlGenerationResponse.ErrorMessage = $"Cannot send the presigned URL generation request, HTTP error code: {response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                presignedUrlGenerationResponse!.IsGenerated = false;
                presignedUrlGenerationResponse.ErrorMessage = "An error occurred duringpresigned URL generation, error: " + ex.Message;
            }

            return presignedUrlGenerationResponse;
        }

        /// <summary>
        /// Uploads raw bytes in two steps: it obtains an upload presigned URL through
        /// GetPresignedUrlAsync, then PUTs the bytes to that URL. A null contentType or expiry
        /// falls back to the class defaults, which are used only for the URL request.
        /// </summary>
        public async Task<FileUploadResponse> UploadFileAsync(byte[] content, string objectKey, string? contentType, int? expiresIn_S)
        {
            FileUploadResponse fileUploadResponse = new FileUploadResponse()
            {
                ObjectKey = objectKey
            };
            try
            {
                PresignedURLGenerationResponse presignedUrlGenerationResponse = await GetPresignedUrlAsync(objectKey, EFileSharingOperation.Upload, contentType ?? DEFAULT_FILE_CONTENT_TYPE, expiresIn_S ?? DEFAULT_FILE_EXPIRATION_S);
                if (presignedUrlGenerationResponse.IsGenerated)
                {
                    // A plain client without the x-api-key header is used, because the access is
                    // granted by the presigned URL itself.
                    using (HttpClient client = new HttpClient())
                    {
                        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, presignedUrlGenerationResponse.PresignedURL);
                        // The bytes are sent as the body as they are, with no headers added on the
                        // content here.
                        request.Content = new ByteArrayContent(content);
                        HttpResponseMessage response = await client.SendAsync(request);
                        if (response.IsSuccessStatusCode)
                        {
                            // The outcome is written to the console as well as being returned in
                            // the response.
                            Console.WriteLine("File uploaded successfully!");
                            fileUploadResponse.IsUploaded = true;
                        }
                        else
                        {
                            Console.WriteLine($"Upload failed with status code: {response.StatusCode}");
                            fileUploadResponse.IsUploaded = false;
                            fileUploadResponse.ErrorMessage = "Failed to upload file using a presigned URL.";
                        }
                    }
                }
                else
                {
                    fileUploadResponse.IsUploaded = false;
                    // The generation error is wrapped, so the caller sees why no upload was
                    // attempted.
                    fileUploadResponse.ErrorMessage = "Failed to generate a presigned URL, error : " + presignedUrlGenerationResponse.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                fileUploadResponse.IsUploaded = false;
                fileUploadResponse.ErrorMessage = "An error occurred duringpresigned URL generation, error: " + ex.Message;
            }
            return fileUploadResponse;
        }


        /// <summary>
        /// Downloads an object by obtaining a download presigned URL and fetching its bytes. On
        /// success, IsDownloaded is true and Data holds the bytes. When no URL is generated, the
        /// response is returned with only ObjectKey set.
        /// </summary>
        public async Task<FileDownloadResponse> DownloadFileAsync(string objectKey, string? contentType, int? expiresIn_S)
        {
            FileDownloadResponse fileDownloadResponse = new FileDownloadResponse
            {
                ObjectKey = objectKey
            };

            try
            {
                PresignedURLGenerationResponse presignedUrlGenerationResponse = await GetPresignedUrlAsync(objectKey, EFileSharingOperation.Download, contentType ?? DEFAULT_FILE_CONTENT_TYPE, expiresIn_S ?? DEFAULT_FILE_EXPIRATION_S);
                if (presignedUrlGenerationResponse.IsGenerated)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // GetByteArrayAsync throws HttpRequestException for a non-success status,
                        // so an HTTP failure here is reported through the catch block with the
                        // exception message.
                        byte[]? fileBytes = await client.GetByteArrayAsync(presignedUrlGenerationResponse.PresignedURL);

                        if (fileBytes != null)
                        {
                            fileDownloadResponse.IsDownloaded = true;
                            fileDownloadResponse.Data = fileBytes;
                        }
                        else
                        {
                            fileDownloadResponse.IsDownloaded = false;
                            fileDownloadResponse.ErrorMessage = "Failed to download file data";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fileDownloadResponse.IsDownloaded = false;
                fileDownloadResponse.ErrorMessage = "An error occurred during downloading file data, error: " + ex.Message;
            }

            return fileDownloadResponse;
        }

        /// <summary>
        /// Deletes an object directly through the management API, with no presigned URL involved.
        /// It reports IsDeleted true only when the reply parses and its status is OK.
        /// </summary>
        public async Task<FileDeletionResponse> DeleteFileAsync(string objectKey)
        {
            FileDeletionResponse fileDeletionResponse = new FileDeletionResponse
            {
                ObjectKey = objectKey
            };
            try
            {
                // DELETE with the object key placed into the query string as given.
                HttpResponseMessage response = await GetHttpClientWithApiKey().DeleteAsync("https://management-api.example" + string.Format("/file?ObjectKey={0}", objectKey));
                if (response.IsSuccessStatusCode)
                {
                    // The reply is parsed into the base file-sharing response, because only
                    // StatusCode and Message are read.
                    var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<BaseAwsFileSharingOperationResponse>();
                    if (success)
                    {
                        BaseAwsFileSharingOperationResponse awsResponse = (BaseAwsFileSharingOperationResponse)data;
                        if (awsResponse.StatusCode == EAwsFileSharingOperationState.OK)
                        {
                            fileDeletionResponse.IsDeleted = true;
                        }
                        else
                        {
                            fileDeletionResponse.IsDeleted = false;
                            fileDeletionResponse.ErrorMessage = awsResponse.Message;
                        }
                    }
                    else
                    {
                        // On a parse failure, IsDeleted and ErrorMessage keep their values from
                        // construction, and only the log records the problem.
                        _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing file deletion response, error is : {err}");
                    }
                }
                else
                {
                    fileDeletionResponse!.IsDeleted = false;
                    fileDeletionResponse.ErrorMessage = $"Cannot send the deletionn request, HTTP error code: {response.StatusCode}";
                }
            }
            catch (Exception ex)
            {
                fileDeletionResponse.IsDeleted = false;
                fileDeletionResponse.ErrorMessage = "An error occurred duringpresigned URL generation, error: " + ex.Message;
            }

            return fileDeletionResponse;
        }

        /// <summary>
        /// Requests connection data for this client id. When the server answers NotAssociated or
        /// NotRegistered, it chains to AcivateMqttClientAsync and returns that result instead. For
        /// example, a NotRegistered reply triggers a POST activation whose connection data is
        /// returned. Any other non-OK status, parse failure, HTTP error or exception yields null.
        /// </summary>
        private async Task<MqttClientConnectionData?> FetchAwsMqttClientConnectionDataAsync()
        {
            try
            {
                HttpResponseMessage response = await GetHttpClientWithApiKey().GetAsync($"https://management-api.example/device/connectiondata?Id={_clientId}");
                if (response.IsSuccessStatusCode)
                {
                    var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientConnectionDataResponse>();
                    if (success)
                    {
                        AwsMqttClientConnectionDataResponse awsResponse = (AwsMqttClientConnectionDataResponse)data;
                        if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                        {
                            // The reply object converts itself into the connection data returned
                            // to GetMqttClientConnectionDataAsync.
                            return awsResponse.GetAwsMqttClientConnectionData();
                        }
                        else
                        {
                            // Only these two statuses trigger activation; other non-OK statuses
                            // fall through to return null without a log entry.
                            if (awsResponse.StatusCode == EAwsProvisioningOperationState.NotAssociated || awsResponse.StatusCode == EAwsProvisioningOperationState.NotRegistered)
                            {
                                return await AcivateMqttClientAsync();
                            }
                        }
                    }
                    else
                    {
                        _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing connection data response, error is : {err}");
                    }
                }
                else
                {
                    _logger.LogWarning($"Cannot send the mqtt client connection data request, HTT error code: {response.StatusCode}");
                }
            }
            catch(Exception ex)
            {
                _logger.LogError("An error occurred during retreiving the aws mqtt client connection data, error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Activates this client id on the server with a POST and expects connection data in the
        /// same reply format as the fetch above. It returns the connection data only for an OK
        /// status and null in every other case.
        /// </summary>
        private async Task<MqttClientConnectionData?> AcivateMqttClientAsync()
        {
            try
            {
                AwsMqttClientActivationRequest request = new AwsMqttClientActivationRequest()
                {
                    Id = _clientId
                };
                string body = JsonSerializer.Serialize(request);
                // POST rather than PUT, unlike the certificate activation endpoints used by
                // ActivateMqttClientsAsync.
                HttpResponseMessage response = await GetHttpClientWithApiKey().PostAsync("https://management-api.example/device/activate", new StringContent(body, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var (success, data, err) = (await response.Content.ReadAsStringAsync()).TryDeserialize<AwsMqttClientConnectionDataResponse>();
                    if (success)
                    {
                        AwsMqttClientConnectionDataResponse awsResponse = (AwsMqttClientConnectionDataResponse)data;
                        if (awsResponse.StatusCode == EAwsProvisioningOperationState.OK)
                        {
                            return awsResponse.GetAwsMqttClientConnectionData();
                        }
                    }
                    else
                    {
                        _logger.LogWarning($"{nameof(AwsClientManagerInterface)} : error during parsing activation response, error is : {err}");
                    }
                }
                else
                {
                    _logger.LogWarning($"Cannot send the mqtt client activation request, HTT error code: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("An error occurred during activating the aws mqtt client, error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds a new HttpClient on every call, with an Accept header for JSON and the API key in
        /// x-api-key. Every management API request in this class goes through it; the presigned URL
        /// transfers do not.
        /// </summary>
        private HttpClient GetHttpClientWithApiKey()
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("x-api-key", _httpApiKey);
            return client;
        }

        public async Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<DiscoveredProduct> mqttClientItems, DiscoverySetting setting)
        {
            return new List<MqttClientAssociationResponse>();
        }
    }
}
