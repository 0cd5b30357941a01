/*
 * Queries, reads, exports and deletes big data archives, whose rows in the repository point
 * through an ObjectKey to compressed files held by the client manager service. A filtered query
 * returns archive DTOs newest first, and reading an archive downloads its file, reads its metadata
 * and then each listed chunk into records of type T. Exports produce pre-signed download URLs,
 * several requested at once. Deletion always removes the stored file before the database row.
 * Failures are caught and turned into an empty list or a response DTO carrying an error message.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Operational.BigDataArchives;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic class for big data archive operation, (data that are potentially to be big and should be archived after records number generaly  )
    /// </summary>
    public class BigDataArchiveBL : BaseWmServerBL
    {
        private readonly IBigDataRepository _repository;
        private readonly IClientManagerInterface _clientManagerInterface;

        public BigDataArchiveBL(ApplicationContext applicationContext, IMapper mapper, ILogger<BigDataArchiveBL> logger, IStringLocalizer<BigDataArchiveBL> localize, IBigDataRepository repository, IClientManagerInterface clientManagerInterface)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _clientManagerInterface = clientManagerInterface;
        }


        /// <summary>
        /// Get filtered big data archive DTOs
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public IEnumerable<BigDataArchiveDTO> GetFilteredBigDataArchiveDTOs(FilteredBigDataArchiveRequestDTO request)
        {

            // base filter expression
            IEnumerable<BigDataArchive> filteredBigDataArchives = _repository.Where<BigDataArchive>(a => (a.DataType == request.DataType && a.ProductId == request.ProductId));
            // adding product item filter expression if needed
            if (request.ProductItemId != null)
            {
                // Only the first filter goes through the repository; this and the date filters use
                // Enumerable.Where because the variable is typed IEnumerable.
                filteredBigDataArchives = filteredBigDataArchives.Where(a => a.ProductItemId == request.ProductItemId);
            }

            // adding from date time filter expression if needed
            if (request.FromDateTime_Utc != null)
            {
                // The date filters keep archives whose range overlaps the requested one, with
                // strict bounds: for a request from 10:00 to 12:00, an archive from 11:00 to 13:00
                // is kept, while one from 09:00 to 10:00 is dropped because its end is not after
                // 10:00.
                filteredBigDataArchives = filteredBigDataArchives.Where(a => a.ToDateTime_Utc > request.FromDateTime_Utc);
            }

            // adding to date time filter expression if needed
            if (request.ToDateTime_Utc != null)
            {
                filteredBigDataArchives = filteredBigDataArchives.Where(a => a.FromDateTime_Utc < request.ToDateTime_Utc);
            }

            // map to DTOs 
            return filteredBigDataArchives.OrderByDescending(a => a.CreationDateTime_Utc).Select(a => _mapper.Map<BigDataArchiveDTO>(a));
        }


        /// <summary>
        /// Get filtered big data archives DB model
        /// </summary>
        /// <param name="filterExpression"></param>
        /// <returns></returns>
        internal IEnumerable<BigDataArchive> GetFilteredBigDataArchives(Expression<Func<BigDataArchive, bool>> filterExpression)
        {
            // Passes the caller's expression straight to the repository with no extra filter or
            // ordering.
            return _repository.Where(filterExpression);
        }

        /// <summary>
        /// Get archived big data 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataType"></param>
        /// <param name="bigDataArchiveId"></param>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetArchivedBigDataRecordsAsync<T>(EBigDataType dataType, int bigDataArchiveId) where T : class, IBigDataModel
        {
            try
            {
                // get the archive
                BigDataArchive archive = _repository.GetById<BigDataArchive>(bigDataArchiveId);

                // A missing archive or one of another data type falls through to the empty list at
                // the end.
                if (archive != null && archive.DataType == dataType)
                {
                    // The whole compressed archive is downloaded once and reused for the metadata
                    // and every chunk.
                    FileDownloadResponse response = await _clientManagerInterface.DownloadFileAsync(archive.ObjectKey, "application/octet-stream", BigDataArchiveTools.BIG_ARCHIVE_PRESIGNED_URL_EXPIRATION_S);
                    if (response.IsDownloaded)
                    {
                        BigDataArchiveMetaData bigDataArchiveMetaData = BigDataArchiveTools.GetBigDataArchiveMetadataFromCompressedData(response.Data, dataType);

                        List<T> bigDataItems = new List<T>();
                        
                        // Chunks are read in the order the metadata lists them and appended to one
                        // list, so records keep that order.
                        foreach (BidDataArchiveChunk chunk in bigDataArchiveMetaData.Chunks)
                        {
                            bigDataItems.AddRange(BigDataArchiveTools.GetBigDataArchiveChunkContentFromCompressedData<T>(response.Data, chunk.FileName));
                        }
                        
                        return bigDataItems;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to  get big data archive content, error {ex.Message}");
            }
            // Not found, wrong type, failed download and exceptions all yield an empty list, which
            // the caller cannot tell apart from an archive with no records.
            return new List<T>();
        }

        /// <summary>
        /// Get multiple archived big data 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bigDataType"></param>
        /// <param name="archiveIds"></param>
        /// <returns></returns>
        public async Task<IEnumerable<T>> GetMultipleArchivedBigDataRecordsAsync<T>(EBigDataType bigDataType, IEnumerable<int> archiveIds) where T : class, IBigDataModel
        {
            // The Select is lazy; WhenAll enumerates it and starts every download at once, and its
            // result array follows the order of archiveIds, so the flattened records keep that
            // order. A repeated id is downloaded twice.
            IEnumerable<Task<IEnumerable<T>>> tasks = archiveIds.Select(async archiveId => await GetArchivedBigDataRecordsAsync<T>(bigDataType, archiveId));
            var entriesList = await Task.WhenAll(tasks);
            return entriesList.SelectMany(entries => entries);
        }


        #region Export big data archives

        /// <summary>
        ///  Get the pre-signed URL to download the big data archive file
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<FileExportResponseDTO> ExportBigDataArchiveFileAsync(int id)
        {
            try
            {
                // A missing row gives the not-found response below and no URL is requested.
                BigDataArchive bigDataArchive = _repository.GetById<BigDataArchive>(id);

                if (bigDataArchive != null)
                {
                    PresignedURLGenerationResponse response = await _clientManagerInterface.GetPresignedUrlAsync(bigDataArchive.ObjectKey, EFileSharingOperation.Download, "application/octet-stream", BigDataArchiveTools.BIG_ARCHIVE_PRESIGNED_URL_EXPIRATION_S, _applicationContext.RequestOrigin);
                    // IsAvailable mirrors whether the URL was generated, and the service's error
                    // message is passed through either way.
                    return new FileExportResponseDTO { Id = id, IsAvailable = response.IsGenerated, PresignedUrl = response.PresignedURL, ErrorMessage = response.ErrorMessage };
                }
                else
                {
                    return FileExportResponseDTO.GetErrorResponse(id, "Reference configuration not found!");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to get big data archive file access, error {ex.Message}");
                // Exceptions become an error response for this id, so callers awaiting several
                // exports never see them thrown.
                return FileExportResponseDTO.GetErrorResponse(id, "Internal error : " + ex.Message);
            }
        }

        public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleBigDataArchiveFilesAsync(MultipleItemRequestDTO multipleBigDataArchiveRequestDTO)
        {
            /// Perform pre-signed access URL generation task array
            List<Task<FileExportResponseDTO>> multiplePresignedKeyGenerationTasks = new();
            // Each call starts its export at once, so all URL requests run concurrently; only ids
            // returned by GetValidIntIds are exported.
            foreach (int id in multipleBigDataArchiveRequestDTO.GetValidIntIds())
            {
                Task<FileExportResponseDTO> exportTask = ExportBigDataArchiveFileAsync(id);
                multiplePresignedKeyGenerationTasks.Add(exportTask);
            }
            // perform and wait for all access URL generation 
            await Task.WhenAll(multiplePresignedKeyGenerationTasks);

            // get the file response 
            List<FileExportResponseDTO> fileExportResponseDTOs = new List<FileExportResponseDTO>();
            foreach (Task<FileExportResponseDTO> task in multiplePresignedKeyGenerationTasks)
            {
                // Result does not block here, since WhenAll has completed every task; responses
                // follow the order of the valid ids.
                fileExportResponseDTOs.Add(task.Result);
            }
            return fileExportResponseDTOs;

        }
        #endregion

        #region Delete old archive big data
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllBigDataArchivesAsync()
        {
            DeleteMultipleOperationResponseDTO deleteMultipleOperationResponseDTO = new DeleteMultipleOperationResponseDTO();
            List<DeleteOperationResponseDTO> deleteOperationResponses = new List<DeleteOperationResponseDTO>();
            // Archives are deleted one at a time, each awaited before the next, and every one gets
            // a response whether or not it succeeded.
            List<BigDataArchive> allBigDataArchives = _repository.GetAll<BigDataArchive>();
            foreach (BigDataArchive bigDataArchive in allBigDataArchives)
            {
                deleteOperationResponses.Add(await DeleteBigDataArchiveAsync(bigDataArchive));
            }
            deleteMultipleOperationResponseDTO.DeleteOperationResponses = deleteOperationResponses.ToArray();

            return deleteMultipleOperationResponseDTO;
        }

        /// <summary>
        /// Delete big data archive from db through id 
        /// Remark : delete the big data archive with all its archived data
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns> 
        public async Task<DeleteOperationResponseDTO> DeleteBigDataArchiveAsync(int id, bool alert = true)
        {
            BigDataArchive bigDataArchive = _repository.GetById<BigDataArchive>(id);
            if (bigDataArchive != null)
            {
                return await DeleteBigDataArchiveAsync(bigDataArchive);
            }
            // An unknown id gets a response carrying that id and a localized not-found message.
            return new DeleteOperationResponseDTO { ItemId = id.ToString(), IsDeleted = false, ErrorMessage = _localize[$"Big data archive not found!"] };
        }

        /// <summary>
        /// Delete multiple big data archive through filter options
        /// </summary>
        /// <param name="multipleBigDataArchiveRequestDTO"></param>
        /// <returns></returns> 
        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleBigDataArchivesAsync(MultipleItemRequestDTO multipleBigDataArchiveRequestDTO)
        {
            DeleteMultipleOperationResponseDTO deleteMultipleOperationResponseDTO = new DeleteMultipleOperationResponseDTO();
            List<DeleteOperationResponseDTO> deleteOperationResponses = new List<DeleteOperationResponseDTO>();

            // get all big data archives to delete
            List<BigDataArchive> bigDataArchivesToDelete = _repository.GetAll<BigDataArchive>();

            // delete one by one
            foreach (int id in multipleBigDataArchiveRequestDTO.GetValidIntIds())
            {
                // Each id is looked up and deleted in turn, so responses follow the request order
                // and an unknown id gives a not-found entry instead of stopping the loop.
                deleteOperationResponses.Add(await DeleteBigDataArchiveAsync(id, false));
            }
            deleteMultipleOperationResponseDTO.DeleteOperationResponses = deleteOperationResponses.ToArray();

            return deleteMultipleOperationResponseDTO;
        }


        private async Task<DeleteOperationResponseDTO> DeleteBigDataArchiveAsync(BigDataArchive bigDataArchive)
        {
            DeleteOperationResponseDTO deleteOperationResponseDTO = new DeleteOperationResponseDTO();
            try
            {
                // The id is set first so that failed and exception responses also identify the
                // archive.
                deleteOperationResponseDTO.ItemId = bigDataArchive.Id.ToString();

                // first we remove the archive file from the cloud
                FileDeletionResponse fileDeletionResponse = await _clientManagerInterface.DeleteFileAsync(bigDataArchive.ObjectKey);
                // if  deletion is successful then we remove the archive entry from database
                if (fileDeletionResponse.IsDeleted)
                {
                    _repository.Delete(bigDataArchive);
                    deleteOperationResponseDTO.IsDeleted = true;
                }
                else
                {
                    // fail to delete the archive data file
                    deleteOperationResponseDTO.IsDeleted = false;
                    // The formatted text, including the service's error, is itself used as the
                    // localization key.
                    deleteOperationResponseDTO.ErrorMessage = _localize[$"Failed to delete the archive data, error : {fileDeletionResponse.ErrorMessage}"];
                }
            }
            catch (Exception e)
            {
                // Exceptions from the file service or the repository become a failed response and
                // are not logged here.
                deleteOperationResponseDTO.IsDeleted = false;
                deleteOperationResponseDTO.ErrorMessage = e.Message;
            }

            return deleteOperationResponseDTO;
        }
        #endregion

    }
}
