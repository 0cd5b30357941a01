/*
 * Adapts the client manager's response-object file API to exception-based calls. Downloads return
 * the bytes or throw FileNotFoundException. Uploads buffer the incoming stream in memory before
 * passing the bytes on, and throw when the store reports failure.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices
{
    public class LocalFileManagementInterface
    {
        private readonly ILogger<LocalFileManagementInterface> _logger;
        private readonly IClientManagerInterface _clientManagerInterface;

        public LocalFileManagementInterface(ILogger<LocalFileManagementInterface> logger, IClientManagerInterface clientManagerInterface)
        {
            _logger = logger;
            _clientManagerInterface = clientManagerInterface;
        }

        /// <summary>
        /// Any download failure, including a read error or a rejected key, becomes
        /// FileNotFoundException, and the underlying error message is dropped.
        /// </summary>
        public async Task<byte[]> GetFileAsBinary(string objectKey)
        {
            FileDownloadResponse response = await _clientManagerInterface.DownloadFileAsync(objectKey);
            if (response.IsDownloaded)
            {
                return response.Data;
            }
            else
            {
                throw new FileNotFoundException($"The file with the object Key {objectKey} was not found.");
            }
        }

        public async Task UploadFileAsync(Stream fileStream, string objectKey)
        {
            try
            {
                // The whole stream is copied into memory, so memory use grows with file size.
                using var memoryStream = new MemoryStream();
                await fileStream.CopyToAsync(memoryStream);

                // A failed write is thrown, so it is logged below and the caller does not report
                // the file as stored.
                FileUploadResponse response = await _clientManagerInterface.UploadFileAsync(memoryStream.ToArray(), objectKey);
                if (!response.IsUploaded)
                {
                    throw new IOException(response.ErrorMessage);
                }
                return;
            }
            catch (Exception ex)
            {
                // Logs the error and then rethrows the original exception unchanged, so the caller
                // still sees it.
                _logger.LogError($"Internal Server Error : " + ex.Message);
                throw;
            }
        }

    }
}
