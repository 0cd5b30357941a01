/*
 * Builds a web server update request, optionally with a presigned download URL for an HTTPS
 * certificate. When the update names a certificate object key, the current CommandSetting supplies
 * the URL timeout. The product's file-transfer address supplies the request origin, and the client
 * manager is asked for the URL. The result object is created first, with the update's Id and type,
 * so that each failure path can return it with IsGenerated false and a message. Data is attached
 * only on success. ProductBL is resolved from a new scope on each call instead of being held as a
 * field.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    /* ************************************************************************/
    public class WebServerUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly WebServerUpdate      _webServerUpdate;
        /// <summary>
        /// Issues the presigned URL used for the certificate download.
        /// </summary>
        private readonly IClientManagerInterface         _clientManagerInterface;
        private readonly SettingBL            _settingBL;
        /// <summary>
        /// Used only to open a short-lived scope for resolving ProductBL.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;

        /* ********************************************************************/
        public Update Update { get { return _webServerUpdate; } }
        public string Name { get { return "Web server update"; } }

        /* ********************************************************************/
        public WebServerUpdateRequestGenerator(
            WebServerUpdate webServerUpdate,
            IClientManagerInterface clientManagerInterface,
            SettingBL settingBL,
            IServiceProvider rootServiceProvider)
        {
            _webServerUpdate = webServerUpdate;
            _clientManagerInterface = clientManagerInterface;
            _settingBL = settingBL;
            _rootServiceProvider = rootServiceProvider;
        }

        // ********************************************************************
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // Created before any work so both failure returns can reuse it; on failure
            // UpdateRequest keeps its Id and type but Data stays null.
            UpdateRequestGenerationResult updateRequestGenerationResult = new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest()
                {
                    Id = _webServerUpdate.Id,
                    Type = _webServerUpdate.UpdateType,
                }
            };

            WebServerUpdateData webServerUpdateData = _webServerUpdate.Data;
            // Mode and ports are copied as they are; HTTPSCertificateURL is filled only when a
            // certificate key is present and a URL is obtained.
            WebServerUpdateRequestData webServerRequestData = new WebServerUpdateRequestData
            {
                WebServerMode = webServerUpdateData.WebServerMode,
                HTTPPort = webServerUpdateData.HttpPort,
                HTTPSPort = webServerUpdateData.HttpsPort,
            };

            // Check if there's an HTTPS certificate to upload
            if (!string.IsNullOrEmpty(webServerUpdateData.HttpsCertificateObjectKey))
            {
                // Any exception from reading the setting, resolving the product or calling the
                // client manager becomes a failed result. Its "Error while" prefix differs from
                // the "Failed to generate" prefix used when the call returns without a URL, so the
                // two cases can be told apart.
                try
                {
                    // Generate presigned URL for certificate download
                    CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();
                    // Null when the product is not found or has no file-transfer address; it is
                    // passed on as null.
                    string localRequestOrigin = GetLocalRequestOrigin();

                    // The content type is fixed to application/octet-stream and the timeout comes
                    // from CommandSetting.PresignedUrlTimeout_S.
                    PresignedURLGenerationResponse presignResponse = await _clientManagerInterface.GetPresignedUrlAsync(
                        webServerUpdateData.HttpsCertificateObjectKey,
                        EFileSharingOperation.Download,
                        "application/octet-stream",
                        commandSetting.PresignedUrlTimeout_S,
                        localRequestOrigin
                    );

                    // A response that is not generated stops the update here, so the request is
                    // never sent without the certificate it names.
                    if (!presignResponse.IsGenerated)
                    {
                        updateRequestGenerationResult.IsGenerated = false;
                        updateRequestGenerationResult.ErrorMessage = "Failed to generate HTTPS certificate URL: " + presignResponse.ErrorMessage;
                        return updateRequestGenerationResult;
                    }

                    // Add HTTPS certificate URL to the web server data
                    webServerRequestData.HTTPSCertificateURL = presignResponse.PresignedURL;
                }
                catch(Exception e)
                {
                    updateRequestGenerationResult.IsGenerated = false;
                    updateRequestGenerationResult.ErrorMessage = "Error while generating HTTPS certificate URL: " + e.Message;
                    return updateRequestGenerationResult;
                }
                
            }

            // Reached when there is no certificate key, or when the URL was obtained.
            updateRequestGenerationResult.UpdateRequest.Data = webServerRequestData;
            return updateRequestGenerationResult;
        }
        
        // ********************************************************************
        private string? GetLocalRequestOrigin()
        {
            // The scope and the ProductBL taken from it are disposed when the method returns.
            using var scope = _rootServiceProvider.CreateScope();
            ProductBL productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();

            // Looks up the product this update targets by the update's ProductId.
            Product? selectedProduct = productBL.GetProduct(_webServerUpdate.ProductId);
            return !string.IsNullOrEmpty(selectedProduct?.FileTransferIPAddress)
                ? $"http://{selectedProduct.FileTransferIPAddress}:{selectedProduct.FileTransferPort}"
                : null;
        }
    }
}
