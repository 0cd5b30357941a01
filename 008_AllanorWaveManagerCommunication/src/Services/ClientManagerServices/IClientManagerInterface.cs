using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.Licenses;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices
{
    /// <summary>
    /// This interface is used to start working with Iot DataPlane
    /// </summary>
    public interface IClientManagerInterface
    {
        /// <summary>
        /// Gets Iot client id
        /// </summary>
        string GetClientId();
        /// <summary>
        /// Gets client connection required data
        /// </summary>
        Task<MqttClientConnectionData> GetMqttClientConnectionDataAsync();
        /// <summary>
        /// Asynchronous operation that assign a list of mqtt client items to the mqtt client manager
        /// </summary>
        /// <param name="mqttClientItems">A list of mqtt client items ids</param>
        /// <returns>The list of mqtt client association responses</returns>
        Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<string> mqttClientItems);
        /// <summary>
        /// Asynchronous operation that assign a list of mqtt client items to the mqtt client manager
        /// </summary>
        /// <param name="mqttClientItems">A list of mqtt client items ids</param>
        /// <param name="setting">The discovery setting which is used to get mqtt client certification data from connection data (wm version &lt; 5.2.0.0 case)</param>
        /// <returns>The list of mqtt client association responses</returns>
        Task<List<MqttClientAssociationResponse>> AssociateMqttClientsAsync(List<DiscoveredProduct> mqttClientItems, DiscoverySetting setting);
        /// <summary>
        /// Asynchronous operation that deassign a list of Iot device to the Iot client
        /// </summary>
        /// <param name="mqttClientItems">A list of mqtt device ids</param>
        /// <returns>The list of mqtt client deassociation responses</returns>
        Task<List<MqttClientDisassociationResponse>> DisassociateMqttClientsAsync(List<string> mqttClientItems);
        /// <summary>
        /// Asynchronous operation that activates wave vision license
        /// </summary>
        /// <param name="licenseCode">The license code to activate</param>
        /// <returns>The license activation reponse</returns>
        Task<LicenseActivationResponse> ActivateLicenseAsync(string licenseCode);
        /// <summary>
        /// Asynchronous operation that activates a list of mqtt client items ids
        /// </summary>
        /// <param name="mqttClientItems">The list of mqtt client item ids</param>
        /// <param name="statusInterval">The status interval to apply</param>
        /// <returns>The list of mqtt client activation responses</returns>
        Task<List<MqttClientUpdateResponse>> ActivateMqttClientsAsync(List<string> mqttClientItems, int statusInterval);
        /// <summary>
        /// Asynchronous operation that deactivates list of mqtt client items ids
        /// </summary>
        /// <param name="mqttClientItems">A list of mqtt client items ids</param>
        /// <returns>The list of mqtt client deactivation responses</returns>
        Task<List<MqttClientUpdateResponse>> DeactivateMqttClientsAsync(List<string> mqttClientItems);
        /// <summary>
        /// Asynchronous method that gets a presigned url to upload or download a type of file
        /// </summary>
        /// <param name="objectKey">The object key (or path to be precise) to upload or download</param>
        /// <param name="fileSharingOperation">The operation type</param>
        /// <param name="contentType">The content type to treat while downloading or uploading the content</param>
        /// <param name="expiresIn_S">The presigned url life timr in second</param>
        /// <param name="localPresignedUrlOrigin">The local presigned url origin to use</param>
        /// <returns>The Http result</returns>
        Task<PresignedURLGenerationResponse> GetPresignedUrlAsync(string objectKey, EFileSharingOperation fileSharingOperation, string contentType, int expiresIn_S, string localPresignedUrlOrigin = null);
        /// <summary>
        /// Asynchronous method that uploads a type of file to s3 bucket
        /// </summary>
        /// <param name="content">The content</param>
        /// <param name="objectKey">The object key (or path to be precise) of the file to upload</param>
        /// <param name="contentType">The content type of the file to upload</param>
        /// <param name="expiresIn_S">The presigned url life time in second in case it is generated</param>
        /// <returns>The task whose the result indicates if the file is uploaded or not</returns>
        Task<FileUploadResponse> UploadFileAsync(byte[] content, string objectKey, string contentType = null, int? expiresIn_S = null);
        /// <summary>
        /// Asynchronous method that downloads a file
        /// </summary>
        /// <param name="objectKey">The object key of the file to download</param>
        /// <param name="contentType">The file content type</param>
        /// <param name="expiresIn_S">The presigned url life time in second in case it is generated</param>
        Task<FileDownloadResponse> DownloadFileAsync(string objectKey, string contentType = null, int? expiresIn_S = null);
        /// <summary>
        /// Asynchronous method that deletes a file
        /// </summary>
        /// <param name="objectKey">The object key of the file to delete</param>
        /// <returns>The task whose the result indicates if the file is deleted or not</returns>
        Task<FileDeletionResponse> DeleteFileAsync(string objectKey);
    }
}
