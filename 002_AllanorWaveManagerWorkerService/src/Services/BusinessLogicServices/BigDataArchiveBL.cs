/*
 * Moves finished hours of big-data records out of the database into compressed archives that are
 * uploaded through the client manager. ArchiveOldBigDataAsync runs one pass per record kind. Each
 * pass reads the distinct product ids and, for each product, walks backward one full UTC hour at a
 * time from the start of the current hour. Records in each non-empty hour are optionally grouped
 * per item, ordered and cut into 1000-record chunks, and paired with a BigDataArchive descriptor.
 * TryToArchiveOldDataAsync serializes and compresses them, uploads the result, then inserts the
 * archive row and deletes the archived records together, removing the upload if that step fails.
 * RemoveFilteredBigDataArchivesAsync deletes matching archives from remote storage and then from
 * the database.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Operational.BigDataArchives;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

/// <summary>
/// Implements IWmWorkerBL, and all methods share the injected repository and client manager. Each
/// archiving pass is independent of the others.
/// </summary>
public class BigDataArchiveBL : IWmWorkerBL
{
    private readonly ILogger<BigDataArchiveBL> _logger;
    /// <summary>
    /// Used through IBigDataRepository for queries and range deletions. It is also cast to
    /// IWmRepository for atomic operations, Where and Delete, and that cast throws if the injected
    /// instance does not implement IWmRepository.
    /// </summary>
    private readonly IBigDataRepository _repository;
    /// <summary>
    /// Uploads archive bytes under an object key and deletes remote files. Deletion happens both
    /// after a failed database step and when archives are removed.
    /// </summary>
    private readonly IClientManagerInterface _clientManagerInterface;

    public BigDataArchiveBL(ILogger<BigDataArchiveBL> logger, IBigDataRepository repository, IInterServiceSignalClient interServiceSignalClient, IClientManagerInterface clientManagerInterface)
    {
        _logger = logger;
        _repository = repository;
        _clientManagerInterface = clientManagerInterface;
    }

    /// <summary>
    /// Runs the passes one after another in a fixed order. Each helper catches and logs its own
    /// exceptions, so a failure for one record kind does not stop the passes that follow.
    /// </summary>
    internal async Task ArchiveOldBigDataAsync()
    {
        #region Wi
        // Wireless interface records are grouped by WirelessInterfaceId, so each interface gets
        // its own archive per product per hour.
        await ArchiveOldProductItemRecordsAsync<WirelessInterfaceRecord>(EBigDataType.WirelessInterfaceRecords, wr => wr.WirelessInterfaceId);
        #endregion Wi

        #region Roaming
        // Roaming records are also grouped by WirelessInterfaceId, giving one archive per
        // interface per hour.
        await ArchiveOldProductItemRecordsAsync<RoamingRecord>(EBigDataType.RoamingRecords, wr => wr.WirelessInterfaceId);
        #endregion Roaming

        #region Gnss

        // GNSS records are not split by item, so there is a single archive per product per hour.
        await ArchiveOldProductRecordsAsync<GnssRecord>(EBigDataType.GnssRecords);
        #endregion Gnss

        #region Cell
        // Cellular records get one archive per CellularElementId per product per hour.
        await ArchiveOldProductItemRecordsAsync<CellularElementRecord>(EBigDataType.CellularElementRecords, cr => cr.CellularElementId);
        #endregion Cell

        #region Bdw
        // Bandwidth items are identified by type and id together, so the grouping key is a tuple.
        // Two items sharing an id but differing in type end up in separate archives.
        await ArchiveOldTypedProductItemRecordsAsync<BandwidthRecord>(EBigDataType.BandwidthRecords, cr => (cr.ProductItemType, cr.ProductItemId));
        #endregion Bdw

        #region Syslog
        // Syslogs are not split by item, like GNSS records.
        await ArchiveOldProductRecordsAsync<Syslog>(EBigDataType.Syslogs);
        #endregion Syslog

        #region WmLog
        // Wmlogs use their own method because they are windowed and ordered by
        // CreationDateTime_Utc instead of ProductionDateTime_Utc.
        await ArchiveOldWmlogsAsync();
        #endregion WmLog
    }

    /// <summary>
    /// Archives product records of (Product association)
    /// one archive per product per hour are created
    /// </summary>
    private async Task ArchiveOldProductRecordsAsync<TDataType>(EBigDataType dataType) where TDataType : BaseProductBigDataModel
    {
        // Any exception, including one from the repository, ends the whole pass for this data type
        // and is logged. Products not reached yet wait for the next call.
        try
        {
            // Product ids are read once, up front. A product whose first record appears after this
            // query is handled on a later call.
            var productIds = await _repository.GetAllDistinctAttributeValuesAsync<TDataType, string>(p => p.ProductId);
            foreach (var productId in productIds)
            {
                var now_Utc = DateTime.UtcNow;
                // The first window ends at the start of the current UTC hour, so records from the
                // running hour are never archived here. At 14:37 the first window is 13:00 to
                // 14:00.
                var lastFullHourEndDateTime_Utc = new DateTime(now_Utc.Year, now_Utc.Month, now_Utc.Day, now_Utc.Hour, 0, 0, DateTimeKind.Utc);
                // Steps back one hour per iteration. The body runs at least once, even when the
                // product only has records in the current hour.
                do
                {
                    var lastFullHourStartDateTime_Utc = lastFullHourEndDateTime_Utc.AddHours(-1);
                    // The window is half-open, with the start included and the end excluded. A
                    // record stamped exactly 13:00:00 belongs to the 13:00 to 14:00 window and is
                    // never taken twice.
                    var records = await _repository.WhereAsync<TDataType>(rr => rr.ProductId == productId
                                                                            && rr.ProductionDateTime_Utc >= lastFullHourStartDateTime_Utc
                                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc);

                    // Empty hours produce no archive and no upload, but the loop still steps back
                    // past them.
                    if (records.Any())
                    {
                        // This creation time is part of the object key, so another archive for the
                        // same product and hour made in a different second gets a distinct key.
                        var currentDateTime_Utc = DateTime.UtcNow;
                        // The key is the client id, then big-data-archives, product id and data
                        // type as folders. The name joins product id with creation, window start
                        // and window end times, each as 14 digits (yyyyMMddHHmmss).
                        var bdaObjectKey = $"{LaunchSettingService.GetClientId()}/big-data-archives/{productId}/{dataType}/{productId}_{currentDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}.zip";

                        var bda = new BigDataArchive
                        {
                            DataType = dataType,
                            ObjectKey = bdaObjectKey,
                            CreationDateTime_Utc = currentDateTime_Utc,
                            FromDateTime_Utc = lastFullHourStartDateTime_Utc,
                            ToDateTime_Utc = lastFullHourEndDateTime_Utc,
                            ProductId = productId,
                        };

                        // Chunk Index starts at 1, while StartIndex is a zero-based offset into
                        // the ordered list. For 2500 records the chunks hold 1000, 1000 and 500
                        // records, with Index 1, 2, 3 and StartIndex 0, 1000, 2000.
                        var chunkIndex = 0;
                        var chunkStartIndex = 0;
                        var bidDataArchiveChunk2ChunkData = new Dictionary<BidDataArchiveChunk, List<TDataType>>();
                        // Sorting by production time before chunking makes each chunk's From and
                        // To its earliest and latest timestamps, and puts the chunks in time
                        // order.
                        foreach (var chunk in records.OrderBy(d => d.ProductionDateTime_Utc).Chunk(1000))
                        {
                            var chunkCount = chunk.Count();

                            var bidDataArchiveChunk = new BidDataArchiveChunk
                            {
                                Index = ++chunkIndex,
                                Count = chunkCount,
                                StartIndex = chunkStartIndex,
                                FromDateTime_Utc = chunk.First().ProductionDateTime_Utc,
                                ToDateTime_Utc = chunk.Last().ProductionDateTime_Utc,
                            };

                            bidDataArchiveChunk2ChunkData.Add(bidDataArchiveChunk, chunk.ToList());
                            chunkStartIndex += chunkCount;
                        }

                        // On failure the records stay in the database. The loop still moves to the
                        // previous hour, so this hour is only retried on a later call.
                        var tryToArchiveOldDataResult = await TryToArchiveOldDataAsync(bidDataArchiveChunk2ChunkData, bda);
                        if (tryToArchiveOldDataResult.isOk)
                            _logger.LogInformation($"{dataType} records well archived for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}");
                        else
                            _logger.LogError($"Failed to archive the {dataType} records for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}, error {tryToArchiveOldDataResult.error}");
                    }

                    // Moving the end back to the old start makes the next window the hour just
                    // before. The loop condition then asks whether this product has any record
                    // older than the new end, and that query sees the deletions just made.
                    lastFullHourEndDateTime_Utc = lastFullHourStartDateTime_Utc;
                } while (await _repository.AnyAsync<TDataType>(rr => rr.ProductId == productId
                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc));
            }
        }
        catch (Exception ex)
        {
            // Only the message and exception type are logged.
            _logger.LogError($"Error during archiving {dataType} records, error: {ex.Message} type {ex.GetType()}");
        }
    }

    /// <summary>
    /// Archives product item records of (Product association)
    /// one archive per product per item per hour are created
    /// </summary>
    private async Task ArchiveOldProductItemRecordsAsync<TDataType>(EBigDataType dataType, Func<TDataType, int> groupSelector) where TDataType : BaseProductBigDataModel
    {
        try
        {
            // Distinct product ids are read from the same record type that is archived.
            var productIds = await _repository.GetAllDistinctAttributeValuesAsync<TDataType, string>(p => p.ProductId);
            foreach (var productId in productIds)
            {
                var now_Utc = DateTime.UtcNow;
                var lastFullHourEndDateTime_Utc = new DateTime(now_Utc.Year, now_Utc.Month, now_Utc.Day, now_Utc.Hour, 0, 0, DateTimeKind.Utc);
                do
                {
                    var lastFullHourStartDateTime_Utc = lastFullHourEndDateTime_Utc.AddHours(-1);
                    var records = await _repository.WhereAsync<TDataType>(rr => rr.ProductId == productId
                                                                            && rr.ProductionDateTime_Utc >= lastFullHourStartDateTime_Utc
                                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc);

                    if (records.Any())
                    {
                        // GroupBy runs in memory on the hour already fetched. Each distinct item
                        // id gets its own key, upload and database step, so one failed group does
                        // not block the others in the same hour.
                        var groupedRecords = records.GroupBy(groupSelector);
                        foreach (var group in groupedRecords)
                        {
                            // The item id goes into both the object key and the archive row's
                            // ProductItemId.
                            var productItemId = group.Key;
                            var currentDateTime_Utc = DateTime.UtcNow;
                            // Same layout as the product-level key, with the item id inserted
                            // after the product id in the name.
                            var bdaObjectKey = $"{LaunchSettingService.GetClientId()}/big-data-archives/{productId}/{dataType}/{productId}_{productItemId}_{currentDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}.zip";

                            var bda = new BigDataArchive
                            {
                                DataType = dataType,
                                ObjectKey = bdaObjectKey,
                                CreationDateTime_Utc = currentDateTime_Utc,
                                FromDateTime_Utc = lastFullHourStartDateTime_Utc,
                                ToDateTime_Utc = lastFullHourEndDateTime_Utc,
                                ProductItemId = productItemId,
                                ProductId = productId,
                            };

                            // Chunk counters restart for every group, so Index and StartIndex
                            // count only that item's records.
                            var chunkIndex = 0;
                            var chunkStartIndex = 0;
                            var bidDataArchiveChunk2ChunkData = new Dictionary<BidDataArchiveChunk, List<TDataType>>();
                            foreach (var chunk in group.OrderBy(d => d.ProductionDateTime_Utc).Chunk(1000))
                            {
                                var chunkCount = chunk.Count();

                                var bidDataArchiveChunk = new BidDataArchiveChunk
                                {
                                    Index = ++chunkIndex,
                                    Count = chunkCount,
                                    StartIndex = chunkStartIndex,
                                    FromDateTime_Utc = chunk.First().ProductionDateTime_Utc,
                                    ToDateTime_Utc = chunk.Last().ProductionDateTime_Utc,
                                };

                                bidDataArchiveChunk2ChunkData.Add(bidDataArchiveChunk, chunk.ToList());
                                chunkStartIndex += chunkCount;
                            }

                            // A failed group leaves only that item's records for this hour in the
                            // database.
                            var tryToArchiveOldDataResult = await TryToArchiveOldDataAsync(bidDataArchiveChunk2ChunkData, bda);
                            if (tryToArchiveOldDataResult.isOk)
                                _logger.LogInformation($"{dataType} records well archived for the id {productItemId} for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}");
                            else
                                _logger.LogError($"Failed to archive the {dataType} records for the id {productItemId} for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}, error {tryToArchiveOldDataResult.error}");
                        }
                    }

                    // The loop condition looks at the whole product, not each item. Iteration
                    // continues while any item of the product still has older records.
                    lastFullHourEndDateTime_Utc = lastFullHourStartDateTime_Utc;
                } while (await _repository.AnyAsync<TDataType>(rr => rr.ProductId == productId
                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc));
            }
        }
        catch (Exception ex)
        {
            // This catch covers every product and item, so one exception abandons the rest of the
            // pass.
            _logger.LogError($"Error during archiving {dataType} records, error: {ex.Message} type {ex.GetType()}");
        }
    }

    /// <summary>
    /// Archives product item records of (Product association)
    /// one archive per product per item type per item id per hour are created
    /// </summary>
    private async Task ArchiveOldTypedProductItemRecordsAsync<TDataType>(EBigDataType dataType, Func<TDataType, (EProductItemType ProductItemType, int ProductItemId)> groupSelector) where TDataType : BaseProductBigDataModel
    {
        try
        {
            var productIds = await _repository.GetAllDistinctAttributeValuesAsync<TDataType, string>(p => p.ProductId);
            foreach (var productId in productIds)
            {
                var now_Utc = DateTime.UtcNow;
                var lastFullHourEndDateTime_Utc = new DateTime(now_Utc.Year, now_Utc.Month, now_Utc.Day, now_Utc.Hour, 0, 0, DateTimeKind.Utc);
                do
                {
                    var lastFullHourStartDateTime_Utc = lastFullHourEndDateTime_Utc.AddHours(-1);
                    var records = await _repository.WhereAsync<TDataType>(rr => rr.ProductId == productId
                                                                            && rr.ProductionDateTime_Utc >= lastFullHourStartDateTime_Utc
                                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc);

                    if (records.Any())
                    {
                        // The tuple key uses value equality, so records group by the pair of item
                        // type and id.
                        var groupedRecords = records.GroupBy(groupSelector);
                        foreach (var group in groupedRecords)
                        {
                            // The tuple's named elements give the two parts of the key.
                            var productItemId = group.Key.ProductItemId;
                            var productItemType = group.Key.ProductItemType;
                            var currentDateTime_Utc = DateTime.UtcNow;
                            // The item type is formatted by the enum's default ToString and placed
                            // before the item id in the name.
                            var bdaObjectKey = $"{LaunchSettingService.GetClientId()}/big-data-archives/{productId}/{dataType}/{productId}_{productItemType}_{productItemId}_{currentDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}.zip";

                            // Unlike the other passes, ProductItemType is also stored on the
                            // archive row.
                            var bda = new BigDataArchive
                            {
                                DataType = dataType,
                                ObjectKey = bdaObjectKey,
                                CreationDateTime_Utc = currentDateTime_Utc,
                                FromDateTime_Utc = lastFullHourStartDateTime_Utc,
                                ToDateTime_Utc = lastFullHourEndDateTime_Utc,
                                ProductItemId = productItemId,
                                ProductItemType = productItemType,
                                ProductId = productId,
                            };

                            var chunkIndex = 0;
                            var chunkStartIndex = 0;
                            var bidDataArchiveChunk2ChunkData = new Dictionary<BidDataArchiveChunk, List<TDataType>>();
                            foreach (var chunk in group.OrderBy(d => d.ProductionDateTime_Utc).Chunk(1000))
                            {
                                var chunkCount = chunk.Count();

                                var bidDataArchiveChunk = new BidDataArchiveChunk
                                {
                                    Index = ++chunkIndex,
                                    Count = chunkCount,
                                    StartIndex = chunkStartIndex,
                                    FromDateTime_Utc = chunk.First().ProductionDateTime_Utc,
                                    ToDateTime_Utc = chunk.Last().ProductionDateTime_Utc,
                                };

                                bidDataArchiveChunk2ChunkData.Add(bidDataArchiveChunk, chunk.ToList());
                                chunkStartIndex += chunkCount;
                            }

                            // Each type-and-id group is uploaded and committed on its own.
                            var tryToArchiveOldDataResult = await TryToArchiveOldDataAsync(bidDataArchiveChunk2ChunkData, bda);
                            if (tryToArchiveOldDataResult.isOk)
                                _logger.LogInformation($"{dataType} records well archived for the id {productItemType}_{productItemId} for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}");
                            else
                                _logger.LogError($"Failed to archive the {dataType} records for the id {productItemType}_{productItemId} for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}, error {tryToArchiveOldDataResult.error}");
                        }
                    }

                    // Steps to the previous hour, with the same product-wide loop condition as the
                    // other passes.
                    lastFullHourEndDateTime_Utc = lastFullHourStartDateTime_Utc;
                } while (await _repository.AnyAsync<TDataType>(rr => rr.ProductId == productId
                                                            && rr.ProductionDateTime_Utc < lastFullHourEndDateTime_Utc));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error during archiving {dataType} records, error: {ex.Message} type {ex.GetType()}");
        }
    }

    /// <summary>
    /// Archives wmlogs
    /// one archive per product per hour is created
    /// </summary>
    private async Task ArchiveOldWmlogsAsync()
    {
        try
        {
            // Distinct product ids come from Wmlog rows only.
            var productIds = await _repository.GetAllDistinctAttributeValuesAsync<Wmlog, string>(p => p.ProductId);
            foreach (var productId in productIds)
            {
                // _chunkSize holds the same 1000-record limit that the other passes write inline.
                const int _chunkSize = 1000;
                var now_Utc = DateTime.UtcNow;
                var lastFullHourEndDateTime_Utc = new DateTime(now_Utc.Year, now_Utc.Month, now_Utc.Day, now_Utc.Hour, 0, 0, DateTimeKind.Utc);
                do
                {
                    var lastFullHourStartDateTime_Utc = lastFullHourEndDateTime_Utc.AddHours(-1);
                    // The hour window is applied to CreationDateTime_Utc, half-open as in the
                    // other passes.
                    var records = await _repository.WhereAsync<Wmlog>(s => s.ProductId == productId
                                                                        && s.CreationDateTime_Utc >= lastFullHourStartDateTime_Utc
                                                                        && s.CreationDateTime_Utc < lastFullHourEndDateTime_Utc);

                    if (records.Any())
                    {
                        var currentDateTime_Utc = DateTime.UtcNow;
                        // The data-type folder is always EBigDataType.Wmlogs.
                        var bdaObjectKey = $"{LaunchSettingService.GetClientId()}/big-data-archives/{productId}/{EBigDataType.Wmlogs}/{productId}_{currentDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")}_{lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}.zip";

                        var bda = new BigDataArchive
                        {
                            DataType = EBigDataType.Wmlogs,
                            ObjectKey = bdaObjectKey,
                            CreationDateTime_Utc = currentDateTime_Utc,
                            FromDateTime_Utc = lastFullHourStartDateTime_Utc,
                            ToDateTime_Utc = lastFullHourEndDateTime_Utc,
                            ProductId = productId,
                        };

                        var chunkIndex = 0;
                        var chunkStartIndex = 0;
                        var bidDataArchiveChunk2ChunkData = new Dictionary<BidDataArchiveChunk, List<Wmlog>>();
                        // Ordering by creation time makes each chunk's From and To its earliest
                        // and latest creation stamps.
                        foreach (var chunk in records.OrderBy(d => d.CreationDateTime_Utc).Chunk(_chunkSize))
                        {
                            var chunkCount = chunk.Count();

                            var bidDataArchiveChunk = new BidDataArchiveChunk
                            {
                                Index = ++chunkIndex,
                                Count = chunkCount,
                                StartIndex = chunkStartIndex,
                                FromDateTime_Utc = chunk.First().CreationDateTime_Utc,
                                ToDateTime_Utc = chunk.Last().CreationDateTime_Utc,
                            };

                            bidDataArchiveChunk2ChunkData.Add(bidDataArchiveChunk, chunk.ToList());
                            chunkStartIndex += chunkCount;
                        }

                        var tryToArchiveOldDataResult = await TryToArchiveOldDataAsync(bidDataArchiveChunk2ChunkData, bda);
                        if (tryToArchiveOldDataResult.isOk)
                            _logger.LogInformation($"Wmlogs well archived for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}");
                        else
                            _logger.LogError($"Failed to archive the wmlogs for the product {productId} between {lastFullHourStartDateTime_Utc.ToString("yyyyMMddHHmmss")} and {lastFullHourEndDateTime_Utc.ToString("yyyyMMddHHmmss")}, error {tryToArchiveOldDataResult.error}");
                    }

                    // Steps to the previous hour, and the loop condition checks
                    // CreationDateTime_Utc against the new end.
                    lastFullHourEndDateTime_Utc = lastFullHourStartDateTime_Utc;
                } while (await _repository.AnyAsync<Wmlog>(s => s.ProductId == productId
                                                                && s.CreationDateTime_Utc < lastFullHourEndDateTime_Utc));
            }
        }
        catch (Exception ex)
        {
            // Logs and ends the Wmlog pass. Remaining products wait for the next call.
            _logger.LogError($"Error during archiving wmlogs, error: {ex.Message} type {ex.GetType()}");
        }
    }

    /// <summary>
    /// Attempts to archive old data by compressing it into archives, uploading them via the client manager, and removing the original records from the database.
    /// </summary>
    internal async Task<(bool isOk, string error)> TryToArchiveOldDataAsync<T>(Dictionary<BidDataArchiveChunk, List<T>> bidDataArchiveChunk2ChunkData, BigDataArchive bigDataArchive) where T : BaseBigDataModel
    {
        // Every thrown or reported failure becomes (false, message), so callers log it and move on
        // to the next hour instead of aborting their loop.
        try
        {
            // The metadata holds the chunk descriptors in dictionary key order, plus the archive's
            // type, times and product and item ids. Hash is a new GUID on every call, so two
            // archives of the same records never share it.
            var bigDataArchiveMetaDataFileContent = JsonSerializer.Serialize(new BigDataArchiveMetaData
            {
                Hash = Guid.NewGuid().ToString(),
                Chunks = bidDataArchiveChunk2ChunkData.Keys.ToList(),
                DataType = bigDataArchive.DataType,
                CreationDateTime_Utc = bigDataArchive.CreationDateTime_Utc,
                FromDateTime_Utc = bigDataArchive.FromDateTime_Utc,
                ToDateTime_Utc = bigDataArchive.ToDateTime_Utc,
                ProductItemId = bigDataArchive.ProductItemId,
                ProductId = bigDataArchive.ProductId,
            });

            // Each chunk becomes one JSON array, stored under the chunk's FileName. If two chunks
            // share a FileName, ToDictionary throws and the catch reports a failure.
            var archives2fileContent = bidDataArchiveChunk2ChunkData.ToDictionary(hvdc => hvdc.Key.FileName, hvdc => JsonSerializer.Serialize(hvdc.Value));

            // The metadata and chunk contents are packed and compressed into one byte array held
            // fully in memory.
            byte[] compressedData = BigDataArchiveTools.CreateAndGetCompressedBigDataArchive(bigDataArchiveMetaDataFileContent, archives2fileContent);

            // The upload happens before any database change, so records are deleted only after
            // their archive has been uploaded.
            var fileUploadResponse = await _clientManagerInterface.UploadFileAsync(compressedData,
                                                                                    bigDataArchive.ObjectKey,
                                                                                    "application/octet-stream",
                                                                                    BigDataArchiveTools.BIG_ARCHIVE_PRESIGNED_URL_EXPIRATION_S);
            // When the upload is not reported as done, nothing in the database is touched.
            if (fileUploadResponse.IsUploaded)
            {
                // The stored size is the compressed length in bytes. It is set before insertion so
                // the inserted row carries it.
                bigDataArchive.FileSize_B = compressedData.Length;
                // The archive-row insertion and the deletion of every archived record id are
                // passed together to PerformAtomicOperationsAsync. Its single boolean result
                // decides the outcome.
                var isOk = await ((IWmRepository)_repository).PerformAtomicOperationsAsync(
                [
                    new Func<WmDbContext, Task>(async dbContext => await ((IWmRepository)_repository).PerformAtomicInsertionPartAsync(dbContext, bigDataArchive)),
                    new Func<WmDbContext, Task>(async dbContext => await _repository.PerformAtomicRangeDeletionPartAsync<T>(dbContext, bidDataArchiveChunk2ChunkData.Values.SelectMany(hvd => hvd.Select(a => a.Id))))
                ]);
                if (!isOk)
                {
                    // If the database step fails, the uploaded file is deleted so it is not left
                    // without a row. The records remain for a later attempt.
                    await _clientManagerInterface.DeleteFileAsync(bigDataArchive.ObjectKey);
                    return (false, "Failed to excute atomic operations to add new big data archive and delete data");
                }
                return (true, string.Empty);
            }
            return (false, $"Failed to upload data archive, error : {fileUploadResponse.ErrorMessage}");
        }
        catch (Exception ex)
        {
            return (false, $"Error during archiving data, error: {ex.Message}");
        }
    }

    /// <summary>
    /// Removes each archive matching the filter from remote storage and then from the database. A
    /// row is deleted only if its remote file deletion succeeded, so an archive whose file deletion
    /// fails keeps its row and can be matched again later.
    /// </summary>
    internal async Task RemoveFilteredBigDataArchivesAsync(Expression<Func<BigDataArchive, bool>> filterExpression)
    {
        try
        {
            // The filter runs through IWmRepository.Where.
            var bigDataArchives2remove = ((IWmRepository)_repository).Where<BigDataArchive>(filterExpression);
            var tasks = new List<Task>();
            // One Task.Run is started per archive, so remote deletions run concurrently.
            tasks.AddRange(bigDataArchives2remove.Select(a => Task.Run(async () =>
            {
                var deletionResult = await _clientManagerInterface.DeleteFileAsync(a.ObjectKey);
                if (deletionResult.IsDeleted)
                {
                    ((IWmRepository)_repository).Delete(a);
                }
            })));
            // Awaiting WhenAll rethrows an exception from any task, which the catch logs. Nothing
            // is retried.
            await Task.WhenAll(tasks);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Exception during removing filtered big data archives, error: {ex.Message} type {ex.GetType()}");
        }

    }
}
