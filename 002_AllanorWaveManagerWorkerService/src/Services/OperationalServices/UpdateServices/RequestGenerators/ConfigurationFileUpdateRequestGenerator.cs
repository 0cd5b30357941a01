/*
 * Builds the request that tells a device to download a configuration file, and mirrors the
 * firmware generator step for step apart from the payload type and the error text. A presigned
 * download URL is requested for the update's object key, with the timeout from the current command
 * setting and an origin derived from the product's file-transfer address. The result begins as
 * generated and is switched to failed with a message on either error path, so it always comes
 * back, carrying either a URL or an error.
 */
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Models;
using Models = Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    public class ConfigurationFileUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly ConfigurationFileUpdate _configurationFileUpdate;
        private readonly IClientManagerInterface _clientManagerInterface;
        private readonly SettingBL _settingBL;
        private readonly IServiceProvider _rootServiceProvider;

        public Models.Update Update => _configurationFileUpdate;

        public string Name => "Configuration file update";

        public ConfigurationFileUpdateRequestGenerator(ConfigurationFileUpdate configurationFileUpdate, IClientManagerInterface clientManagerInterface, SettingBL settingBL, IServiceProvider serviceProvider)
        {
            _configurationFileUpdate = configurationFileUpdate;
            _clientManagerInterface = clientManagerInterface;
            _settingBL = settingBL;
            _rootServiceProvider = serviceProvider;
        }

        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            // Id and Type are set before the try block, so they are present even when generation
            // fails.
            UpdateRequestGenerationResult result = new()
            {
                IsGenerated = true,
                UpdateRequest = new()
                {
                    Id = _configurationFileUpdate.Id,
                    Type = _configurationFileUpdate.UpdateType
                }
            };

            try
            {
                CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();

                string? requestOrigin = GetLocalRequestOrigin();
                Communication.Data.FileSharing.PresignedURLGenerationResponse preseignedUrlResponse = await _clientManagerInterface.GetPresignedUrlAsync(_configurationFileUpdate.Data.ObjectKey, Communication.Data.FileSharing.EFileSharingOperation.Download, "application/octet-stream", commandSetting.PresignedUrlTimeout_S, requestOrigin);
                // A rejected presign stops here and forwards the client manager's error text,
                // leaving Data unset.
                if (!preseignedUrlResponse.IsGenerated)
                {
                    result.IsGenerated = false;
                    result.ErrorMessage = $"Failed to generate presigned URL: {preseignedUrlResponse.ErrorMessage}";
                    return result;
                }

                // Data is filled only after a successful presign, so a generated request always
                // carries a URL.
                result.UpdateRequest.Data = new ConfigurationFileUpdateRequestData
                {
                    URL = preseignedUrlResponse.PresignedURL
                };
            }
            catch (Exception ex)
            {
                // This catch covers failures in reading settings, looking up the product and
                // calling the client manager alike.
                result.IsGenerated = false;
                result.ErrorMessage = $"Error while generating update request: {ex.Message}";
            }

                return result;
        }

        private string? GetLocalRequestOrigin()
        {
            // The scope lives only for this lookup, and ProductBL is resolved from it rather than
            // from the root provider.
            using var scope = _rootServiceProvider.CreateScope();

            ProductBL productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();
            Product? product = productBL.GetProduct(_configurationFileUpdate.ProductId);

            return string.IsNullOrEmpty(product?.FileTransferIPAddress) ? null : $"http://{product.FileTransferIPAddress}:{product.FileTransferPort}";
        }
    }
}
