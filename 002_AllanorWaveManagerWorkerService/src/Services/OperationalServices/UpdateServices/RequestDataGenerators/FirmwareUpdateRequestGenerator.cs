/*
 * Builds the request that tells a device to download a firmware image, starting from a result
 * already marked as generated with the update's id and type. The download URL comes from the
 * client manager's presigned URL call, using the timeout from the current command setting and an
 * origin built from the product's file-transfer address, which is looked up in a fresh service
 * scope. Any failure, whether a failed presign response or an exception, sets IsGenerated to false
 * with a message, so callers check the flag instead of catching.
 */
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Models;
using Models = Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators;
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators
{
    public class FirmwareUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly FirmwareUpdate _firmwareUpdate;
        private readonly IClientManagerInterface _clientManagerInterface;
        private readonly SettingBL _settingBL;
        private readonly IServiceProvider _rootServiceProvider;

        public Models.Update Update => _firmwareUpdate;

        public string Name => "Firmware update";

        public FirmwareUpdateRequestGenerator(FirmwareUpdate firmwareUpdate, IClientManagerInterface clientManagerInterface, SettingBL settingBL, IServiceProvider rootServiceProvider)
        {
            _firmwareUpdate = firmwareUpdate;
            _clientManagerInterface = clientManagerInterface;
            _settingBL = settingBL;
            _rootServiceProvider = rootServiceProvider;
        }

        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            UpdateRequestGenerationResult result = new()
            {
                IsGenerated = true,
                UpdateRequest = new()
                {
                    Id = _firmwareUpdate.Id,
                    Type = _firmwareUpdate.UpdateType
                }
            };

            try
            {
                CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();

                string? requestOrigin = GetLocalRequestOrigin();
                Communication.Data.FileSharing.PresignedURLGenerationResponse presignedUrlResponse = await _clientManagerInterface.GetPresignedUrlAsync(_firmwareUpdate.Data.ObjectKey, Communication.Data.FileSharing.EFileSharingOperation.Download, "application/octet-stream", commandSetting.PresignedUrlTimeout_S, requestOrigin);
                // On a failed presign the method returns early, and the request keeps its id and
                // type but has no Data.
                if (!presignedUrlResponse.IsGenerated)
                {
                    result.IsGenerated = false;
                    result.ErrorMessage = $"Failed to generate presigned URL: {presignedUrlResponse.ErrorMessage}";
                    return result;
                }

                result.UpdateRequest.Data = new FirmwareUpdateRequestData
                {
                    URL = presignedUrlResponse.PresignedURL
                };
            }
            catch (Exception ex)
            {
                // Exceptions from the settings lookup, the product lookup or the presign call are
                // all turned into a message here, so this method does not throw for them.
                result.IsGenerated = false;
                result.ErrorMessage = $"Error while generating firmware update request: {ex.Message}";
            }

            return result;
        }

        private string? GetLocalRequestOrigin()
        {
            // ProductBL is resolved from a scope that is created here and disposed when the method
            // returns, because this class holds only the root provider.
            using var scope = _rootServiceProvider.CreateScope();

            ProductBL productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();
            Product? product = productBL.GetProduct(_firmwareUpdate.ProductId);

            return string.IsNullOrEmpty(product?.FileTransferIPAddress) ? null : $"http://{product.FileTransferIPAddress}:{product.FileTransferPort}";
        }
    }
}
