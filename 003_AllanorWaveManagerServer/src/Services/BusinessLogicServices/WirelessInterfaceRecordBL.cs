/*
 * Builds chart-ready time series and DTO lists of wireless interface records and roaming records
 * for one or several wireless interfaces. Each read merges rows still held in the big-data
 * repository with rows loaded back from big-data archives whose time span overlaps the request,
 * and applies the same inclusive date bounds to both sources. Raw series are mapped to
 * WirelessInterfaceRecordDTO. RSSI and association series reshape those records into
 * ProductItemRecordDTO points and pass them through ChartTools.GetUsefulProductItemRecordSerie.
 * Each point and each roaming access point gets a per-BSSID colour from a lookup cached in an
 * instance dictionary, so a colour resolved once is reused for the lifetime of this object.
 */
using AutoMapper;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// The _mapper used by both mapping helpers comes from the base class, which receives it in the
    /// constructor.
    /// </summary>
    public class WirelessInterfaceRecordBL : BaseWmServerBL
    {
        #region Fields

        private const int MIN_ROAMING_DELAY_S = 10;
        private const int MAX_ACCEPTABLE_ROAMING_SIGNAL_DIFFERENCE_DBM = 5;


        /// <summary>
        /// Resolves interfaces by id to supply the ProductId and ChartColor of each series, and
        /// finds the access point interface during colour lookup.
        /// </summary>
        private readonly WirelessInterfaceBL _wirelessInterfaceBL;
        /// <summary>
        /// Used only by the colour lookup, to find the wireless element whose MAC address equals a
        /// BSSID.
        /// </summary>
        private readonly ElementBL _elementBL;
        /// <summary>
        /// Selects archives by data type, product item and time span, then loads the records they
        /// hold.
        /// </summary>
        private readonly BigDataArchiveBL _bigDataArchiveBL;
        /// <summary>
        /// Holds records that are not archived; queried with WhereAsync and a predicate.
        /// </summary>
        private readonly IBigDataRepository _repository;
        /// <summary>
        /// Cache from BSSID to chart colour, filled lazily by
        /// GetWirelessInterfaceRecordBSsidChartColor. Keys are compared case-sensitively, and a
        /// BSSID whose access point can't be found maps to an empty string, so that miss is cached
        /// as well. Entries are never removed while this instance lives.
        /// </summary>
        private Dictionary<string, string> _bssid2BssidChartColors { get; set; } = new();

        #endregion

        #region Constructor

        /// <summary>
        /// The first four arguments go to the base class. The rest are kept for the record queries
        /// and for the BSSID colour lookup.
        /// </summary>
        public WirelessInterfaceRecordBL(ApplicationContext applicationContext,
                                         IMapper mapper,
                                         ILogger<WirelessInterfaceRecordBL> logger,
                                         IStringLocalizer<WirelessInterfaceRecordBL> localize,
                                         IBigDataRepository repository,
                                         ElementBL elementBL,
                                         WirelessInterfaceBL wirelessInterfaceBL,
                                         BigDataArchiveBL bigDataArchiveBL) : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _elementBL = elementBL;
            _wirelessInterfaceBL = wirelessInterfaceBL;
            _bigDataArchiveBL = bigDataArchiveBL;
        }

        #endregion

        #region WirelessInterfaceRecord

        #region Filtered

        /// <summary>
        /// Returns the raw record series of one wireless interface, sorted by production time, with
        /// each record's BSSID colour filled in.
        /// </summary>
        public async Task<WirelessInterfaceRecordSerieDTO> GetFilteredWirelessInterfaceRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // The interface is resolved before any record is read. An unknown id skips both the
            // repository and the archive queries.
            var wirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filterRequestDTO.ProductItemId).FirstOrDefault();
            if (wirelessInterface != null)
            {
                // Stored and archived records come back concatenated in no particular order, so
                // the series is ordered by ProductionDateTime_Utc here.
                var filteredWirelessInterfaceRecords = await GetFilteredWirelessInterfaceRecordsAsync(filterRequestDTO);
                return new WirelessInterfaceRecordSerieDTO
                {
                    ProductId = wirelessInterface.ProductId,
                    WirelessInterfaceId = filterRequestDTO.ProductItemId,
                    ChartColor = wirelessInterface.ChartColor,
                    Datas = filteredWirelessInterfaceRecords
                                .OrderBy(wir => wir.ProductionDateTime_Utc)
                                .Select(wir => GetMappedWirelessInterfaceRecordDTO(wir))
                                .ToList()
                };
            }
            else
            {
                // Fallback for an unknown interface. Only the id is set, ProductId and ChartColor
                // keep their defaults, and Datas is empty rather than null.
                return new WirelessInterfaceRecordSerieDTO
                {
                    WirelessInterfaceId = filterRequestDTO.ProductItemId,
                    Datas = new List<WirelessInterfaceRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Multi-interface variant of the raw series. It emits one series per request entry, in
        /// request order, so a duplicated entry yields a duplicated series.
        /// </summary>
        public async Task<List<WirelessInterfaceRecordSerieDTO>> GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var wirelessInterfaceRecordSeries = new List<WirelessInterfaceRecordSerieDTO>();
            // All records for every requested interface are fetched in one pass over the widest
            // date window. Each entry then narrows that shared set in memory.
            var filteredWirelessInterfaceRecords = await GetFilteredMultipleWirelessInterfaceRecordsAsync(filteredMultipleRequestDTO);
            // For each entry the interface is looked up separately, so n entries cost n lookups on
            // top of the single record fetch.
            filteredMultipleRequestDTO.FilteredProductItemRecordRequests.ForEach(filteredProductItemRecordRequest =>
            {
                var wirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filteredProductItemRecordRequest.ProductItemId).FirstOrDefault();
                if (wirelessInterface != null)
                {
                    // The shared record set is filtered again by this entry's own interface id and
                    // inclusive From/To bounds. Without that step, one entry would show records
                    // that belong to another interface or lie outside its own window. A null bound
                    // on an entry leaves that side open.
                    wirelessInterfaceRecordSeries.Add(new WirelessInterfaceRecordSerieDTO
                    {
                        ProductId = wirelessInterface.ProductId,
                        WirelessInterfaceId = filteredProductItemRecordRequest.ProductItemId,
                        ChartColor = wirelessInterface.ChartColor,
                        Datas = filteredWirelessInterfaceRecords
                                .Where(wir => wir.WirelessInterfaceId == filteredProductItemRecordRequest.ProductItemId
                                            && (filteredProductItemRecordRequest.FromDateTime_Utc == null || wir.ProductionDateTime_Utc >= filteredProductItemRecordRequest.FromDateTime_Utc)
                                            && (filteredProductItemRecordRequest.ToDateTime_Utc == null || wir.ProductionDateTime_Utc <= filteredProductItemRecordRequest.ToDateTime_Utc))
                                .OrderBy(wir => wir.ProductionDateTime_Utc)
                                .Select(wir => GetMappedWirelessInterfaceRecordDTO(wir))
                                .ToList()
                        });
                }
                else
                {
                    // An unknown interface still gets a placeholder series with empty Datas, so
                    // the output keeps one series per request entry.
                    wirelessInterfaceRecordSeries.Add(new WirelessInterfaceRecordSerieDTO
                    {
                        WirelessInterfaceId = filteredProductItemRecordRequest.ProductItemId,
                        Datas = new List<WirelessInterfaceRecordDTO>()
                    });
                }
            });
            return wirelessInterfaceRecordSeries;
        }

        /// <summary>
        /// RSSI series of one interface. Each point's series identifier is the BSSID, so a chart
        /// can split the line by access point.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRssiRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var wirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filterRequestDTO.ProductItemId).FirstOrDefault();
            if (wirelessInterface != null)
            {
                var filteredWirelessInterfaceRecords = await GetFilteredWirelessInterfaceRecordsAsync(filterRequestDTO);
                // Records without Signal_dBm are dropped before the connection test. A
                // disconnected record that has no signal value is therefore omitted rather than
                // plotted at the not-connected value.
                filteredWirelessInterfaceRecords = filteredWirelessInterfaceRecords.Where(wir => wir.Signal_dBm.HasValue);
                var productItemRecordSerieDTO = new ProductItemRecordSerieDTO
                {
                    ProductId = wirelessInterface.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = wirelessInterface.ChartColor,
                    Datas = filteredWirelessInterfaceRecords
                                    .OrderBy(wir => wir.ProductionDateTime_Utc)
                                    .Select(wir =>
                                    {
                                        // A Connected record plots its Signal_dBm. Any other state
                                        // plots ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE in
                                        // its place, whatever signal was recorded. For example, a
                                        // Disconnected record holding a signal reading is still
                                        // drawn at the threshold value.
                                        var productItemRecordDTO = new ProductItemRecordDTO
                                        {
                                            DateTime_Utc = wir.ProductionDateTime_Utc,
                                            Value = wir.ConnectionState == EConnectionState.Connected ? wir.Signal_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE,
                                            SerieIdentifier = wir.BSsid,
                                            SerieChartColor = GetWirelessInterfaceRecordBSsidChartColor(wir.BSsid)
                                        };

                                        return productItemRecordDTO;
                                    }).ToList(),
                    IsDataAggregated = false
                };
                // The assembled series is returned through
                // ChartTools.GetUsefulProductItemRecordSerie, not as built.
                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerieDTO);
            }
            else
            {
                // An unknown interface returns an empty series carrying only the requested id and
                // type, and it bypasses ChartTools.
                return new ProductItemRecordSerieDTO
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Builds on GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync, so the records arrive
        /// already split per entry, date-bounded and sorted. Each series is then turned into RSSI
        /// points.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRssiRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();
            var filteredWirelessInterfaceRecordSeries = await GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync(filteredMultipleRequestDTO);
            filteredWirelessInterfaceRecordSeries.ForEach(filteredRecordSerie =>
            {
                // ProductItemType is fixed to WirelessInterface here rather than taken from the
                // request. A placeholder series for an unknown interface still passes through,
                // with empty Datas and default ProductId.
                var productItemRecordSerieDTO = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.WirelessInterfaceId,
                    ProductItemType = EProductItemType.WirelessInterface,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(wir => wir.Signal_dBm.HasValue)
                                    .OrderBy(wir => wir.ProductionDateTime_Utc)
                                    .Select(wir =>
                                    {
                                        // Same point rule as the single RSSI series: signal when
                                        // Connected, otherwise the not-connected threshold value.
                                        var productItemRecordDTO = new ProductItemRecordDTO
                                        {
                                            DateTime_Utc = wir.ProductionDateTime_Utc,
                                            Value = wir.ConnectionState == EConnectionState.Connected ? wir.Signal_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE,
                                            SerieIdentifier = wir.BSsid,
                                            SerieChartColor = GetWirelessInterfaceRecordBSsidChartColor(wir.BSsid)
                                        };

                                        return productItemRecordDTO;
                                    }).ToList(),
                    IsDataAggregated = false
                };
                // Unlike the single-interface method, even a placeholder series goes through
                // GetUsefulProductItemRecordSerie.
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerieDTO));
            });
            return productItemRecordSeries;
        }

        /// <summary>
        /// Series of associated client counts for one interface, one point per record that holds a
        /// count, split by BSSID.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredAssociationRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var wirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filterRequestDTO.ProductItemId).FirstOrDefault();
            if (wirelessInterface != null)
            {
                var filteredWirelessInterfaceRecords = await GetFilteredWirelessInterfaceRecordsAsync(filterRequestDTO);
                // Records with no AssociatedClientsNumber are dropped, so gaps are left out rather
                // than plotted as zero.
                filteredWirelessInterfaceRecords = filteredWirelessInterfaceRecords.Where(wir => wir.AssociatedClientsNumber.HasValue);
                var productItemRecordSerieDTO = new ProductItemRecordSerieDTO
                {
                    ProductId = wirelessInterface.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = wirelessInterface.ChartColor,
                    Datas = filteredWirelessInterfaceRecords
                                    .OrderBy(wir => wir.ProductionDateTime_Utc)
                                    .Select(wir =>
                                    {
                                        // The value is the client count as recorded, with no
                                        // connection-state substitution as in the RSSI series.
                                        var productItemRecordDTO = new ProductItemRecordDTO
                                        {
                                            DateTime_Utc = wir.ProductionDateTime_Utc,
                                            Value = wir.AssociatedClientsNumber,
                                            SerieIdentifier = wir.BSsid,
                                            SerieChartColor = GetWirelessInterfaceRecordBSsidChartColor(wir.BSsid)
                                        };

                                        return productItemRecordDTO;
                                    }).ToList(),
                    IsDataAggregated = false
                };
                // Passed through ChartTools.GetUsefulProductItemRecordSerie like the RSSI series.
                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerieDTO);
            }
            else
            {
                return new ProductItemRecordSerieDTO
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Association counterpart of the multi-interface RSSI method, reusing the per-entry raw
        /// series.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleAssociationRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();
            var filteredWirelessInterfaceRecordSeries = await GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync(filteredMultipleRequestDTO);
            filteredWirelessInterfaceRecordSeries.ForEach(filteredRecordSerie =>
            {
                // Type is fixed to WirelessInterface. A series whose records all lack a count ends
                // up with empty Datas.
                var productItemRecordSerieDTO = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.WirelessInterfaceId,
                    ProductItemType = EProductItemType.WirelessInterface,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(wir => wir.AssociatedClientsNumber.HasValue)
                                    .OrderBy(wir => wir.ProductionDateTime_Utc)
                                    .Select(wir =>
                                    {
                                        var productItemRecordDTO = new ProductItemRecordDTO
                                        {
                                            DateTime_Utc = wir.ProductionDateTime_Utc,
                                            Value = wir.AssociatedClientsNumber,
                                            SerieIdentifier = wir.BSsid,
                                            SerieChartColor = GetWirelessInterfaceRecordBSsidChartColor(wir.BSsid)
                                        };

                                        return productItemRecordDTO;
                                    }).ToList(),
                    IsDataAggregated = false
                };
                // Every series, including placeholders, goes through ChartTools before being
                // added.
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerieDTO));
            });
            return productItemRecordSeries;
        }

        #region Private methods

        /// <summary>
        /// AutoMapper produces the DTO. When a BSSID is present its colour is then set from the
        /// cached lookup.
        /// </summary>
        private WirelessInterfaceRecordDTO GetMappedWirelessInterfaceRecordDTO(WirelessInterfaceRecord wirelessInterfaceRecord)
        {
            var wirelessInterfaceRecordDTO = _mapper.Map<WirelessInterfaceRecordDTO>(wirelessInterfaceRecord);
            // With a null or empty BSSID the lookup is skipped, so BSsidChartColor keeps whatever
            // the mapper produced.
            if (!string.IsNullOrEmpty(wirelessInterfaceRecord.BSsid))
            {
                wirelessInterfaceRecordDTO.BSsidChartColor = GetWirelessInterfaceRecordBSsidChartColor(wirelessInterfaceRecord.BSsid);
            }
            return wirelessInterfaceRecordDTO;
        }

        /// <summary>
        /// Reads one interface's records from two sources, the live repository and matching
        /// archives, and applies the same inclusive date bounds to both.
        /// </summary>
        private async Task<IEnumerable<WirelessInterfaceRecord>> GetFilteredWirelessInterfaceRecordsAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // A null From or To leaves that side of the window open, so a request with both null
            // returns every stored record of the interface.
            var filteredStoredWirelessInterfaceRecords = await _repository.WhereAsync<WirelessInterfaceRecord>(wir =>
                                                                                            (filterRequestDTO.ProductItemId == wir.WirelessInterfaceId)
                                                                                         && (filterRequestDTO.FromDateTime_Utc == null || wir.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc)
                                                                                         && (filterRequestDTO.ToDateTime_Utc == null || wir.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Archives are chosen by a strict overlap of their span with the request. For example,
            // with From = 10:00 an archive ending exactly at 10:00 is not read, while one ending
            // at 10:01 is.
            var filteredArchivedBigDataArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda =>
                                                                                                        bda.DataType == EBigDataType.WirelessInterfaceRecords
                                                                                                     && (filterRequestDTO.ProductItemId == bda.ProductItemId)
                                                                                                     && (filterRequestDTO.FromDateTime_Utc == null || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc)
                                                                                                     && (filterRequestDTO.ToDateTime_Utc == null || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc));
            // Archives are already restricted to this interface, so their records are filtered by
            // date only, with inclusive bounds.
            var filteredArchivedCPEConnectionRecord = (await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<WirelessInterfaceRecord>(EBigDataType.WirelessInterfaceRecords, filteredArchivedBigDataArchives.Select(wira => wira.Id)))
                                                                    .Where(wir => (filterRequestDTO.FromDateTime_Utc == null || wir.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc) &&
                                                                             (filterRequestDTO.ToDateTime_Utc == null || wir.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Stored records come first, then archived ones. Nothing is deduplicated or sorted,
            // and the archived part is filtered lazily when enumerated.
            return filteredStoredWirelessInterfaceRecords.Concat(filteredArchivedCPEConnectionRecord);
        }

        /// <summary>
        /// Multi-interface fetch over the union of all entries' windows. Callers must filter each
        /// entry's records again afterwards.
        /// </summary>
        private async Task<IEnumerable<WirelessInterfaceRecord>> GetFilteredMultipleWirelessInterfaceRecordsAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            // The earliest From across entries, or null if any entry has no From. For example,
            // entries from 10:00 and 12:00 give 10:00, and adding an entry with no From gives
            // null, which means unbounded. An empty entry list also yields null.
            DateTime? minDateTimeFrom = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => filteredProductItemRecordRequest.FromDateTime_Utc == null) ? null : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Min(filteredProductItemRecordRequest => filteredProductItemRecordRequest.FromDateTime_Utc);
            // The latest To across entries, or null as soon as one entry has no upper bound.
            DateTime? maxDateTimeTo = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ToDateTime_Utc == null) ? null : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Max(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ToDateTime_Utc);
            // A lazy sequence of the requested ids, evaluated inside both predicates below.
            // Duplicate ids do no harm, since only Contains is used.
            var allProductItemIds = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Select(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ProductItemId);
            // Fetches stored records of every requested interface inside the combined window.
            var filteredStoredWirelessInterfaceRecords = await _repository.WhereAsync<WirelessInterfaceRecord>(wir =>
                                                                                            allProductItemIds.Contains(wir.WirelessInterfaceId)
                                                                                         && (minDateTimeFrom == null || wir.ProductionDateTime_Utc >= minDateTimeFrom)
                                                                                         && (maxDateTimeTo == null || wir.ProductionDateTime_Utc <= maxDateTimeTo));

            // Archives lacking a ProductItemId are excluded before .Value is read. The same strict
            // span overlap is used as in the single-interface fetch, against the combined window.
            var filteredArchivedBigDataArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda =>
                                                                                                        bda.DataType == EBigDataType.WirelessInterfaceRecords
                                                                                                     && bda.ProductItemId != null
                                                                                                     && allProductItemIds.Contains(bda.ProductItemId!.Value)
                                                                                                     && (minDateTimeFrom == null || bda.ToDateTime_Utc > minDateTimeFrom)
                                                                                                     && (maxDateTimeTo == null || bda.FromDateTime_Utc < maxDateTimeTo));
            // Archived records are bounded only by the combined window, so records of another
            // entry's window can remain until the caller filters them again.
            var filteredArchivedCPEConnectionRecord = (await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<WirelessInterfaceRecord>(EBigDataType.WirelessInterfaceRecords, filteredArchivedBigDataArchives.Select(wira => wira.Id)))
                                                                    .Where(wir => (minDateTimeFrom == null || wir.ProductionDateTime_Utc >= minDateTimeFrom) &&
                                                                             (maxDateTimeTo == null || wir.ProductionDateTime_Utc <= maxDateTimeTo));

            // Concatenated without sorting or deduplication, as in the single-interface fetch.
            return filteredStoredWirelessInterfaceRecords.Concat(filteredArchivedCPEConnectionRecord);
        }

        /// <summary>
        /// Resolves the chart colour of an access point from a BSSID. It looks for a wireless
        /// element whose MAC address equals the BSSID, then that element's interface whose current
        /// BSSID equals it, and uses the interface's ChartColor.
        /// </summary>
        private string GetWirelessInterfaceRecordBSsidChartColor(string wirelessInterfaceRecordBSsid)
        {
            // A null BSSID returns an empty string and is never stored, since a null dictionary
            // key would throw.
            if (wirelessInterfaceRecordBSsid == null)
            {
                return string.Empty;
            }
            // The cache lookup is case-sensitive, while the MAC comparison below ignores case. Two
            // spellings of one BSSID are therefore resolved and cached separately.
            if(!_bssid2BssidChartColors.ContainsKey(wirelessInterfaceRecordBSsid))
            {
                // An empty placeholder is stored before the lookups, so a BSSID that matches no
                // element or interface is cached as empty and not queried again.
                _bssid2BssidChartColors[wirelessInterfaceRecordBSsid] = string.Empty;
                // Find associated ap (there is a dichotomy between WIBssid and WElementMacAddress)
                var apWirelessElement = _elementBL.GetFilteredElements<WirelessElement>(we => !string.IsNullOrEmpty(we.MacAddress) && we.MacAddress.ToLower() == wirelessInterfaceRecordBSsid.ToLower()).FirstOrDefault();
                // When several elements share the MAC address, only the first returned is used.
                // The interface must also report this BSSID exactly in its CurrentStatus, with a
                // case-sensitive comparison.
                if (apWirelessElement != null)
                {
                    // assuming 1 wireless interface per ap
                    var apWirelessInterface = _wirelessInterfaceBL.GetNestedFilteredWirelessItems<WirelessInterface>(wi => wi.WirelessElementId == apWirelessElement.Id
                                                                                                                     && wi.CurrentStatus != null
                                                                                                                     && wi.CurrentStatus.BSsid == wirelessInterfaceRecordBSsid).FirstOrDefault();
                    // Only a fully matched interface replaces the empty placeholder with its
                    // ChartColor.
                    if (apWirelessInterface != null)
                    {
                        _bssid2BssidChartColors[wirelessInterfaceRecordBSsid] = apWirelessInterface.ChartColor;
                    }
                }
            }
            // The key is always present at this point, because it was either found in the cache or
            // inserted above.
            return _bssid2BssidChartColors[wirelessInterfaceRecordBSsid];
        }

        #endregion

        #endregion

        #endregion

        #region RoamingRecord

        #region Filtered

        /// <summary>
        /// Returns roaming records of one interface, stored and archived, without sorting. The
        /// mapping, and with it any colour lookups, runs only when the caller enumerates the
        /// result.
        /// </summary>
        public async Task<IEnumerable<RoamingRecordDTO>> GetFilteredRoamingRecordDTOsAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var filteredRoamingRecords = await GetFilteredRoamingRecordsAsync(filterRequestDTO);
            return filteredRoamingRecords.Select(rr => GetMappedRoamingRecordDTO(rr));
        }

        #region Private methods

        /// <summary>
        /// Same two-source pattern as the wireless interface record fetch, applied to RoamingRecord
        /// and to archives of type RoamingRecords.
        /// </summary>
        private async Task<IEnumerable<RoamingRecord>> GetFilteredRoamingRecordsAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // Null date bounds leave that side of the window open.
            var filteredStoredRoamingRecords = await _repository.WhereAsync<RoamingRecord>(rr =>
                                                                                            (filterRequestDTO.ProductItemId == rr.WirelessInterfaceId)
                                                                                         && (filterRequestDTO.FromDateTime_Utc == null || rr.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc)
                                                                                         && (filterRequestDTO.ToDateTime_Utc == null || rr.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Strict span overlap again, so an archive that ends exactly at From or starts exactly
            // at To is skipped.
            var filteredArchivedBigDataArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda =>
                                                                                                        bda.DataType == EBigDataType.RoamingRecords
                                                                                                     && (filterRequestDTO.ProductItemId == bda.ProductItemId)
                                                                                                     && (filterRequestDTO.FromDateTime_Utc == null || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc)
                                                                                                     && (filterRequestDTO.ToDateTime_Utc == null || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc));
            // Archived roaming records are bounded by date only, inclusively, because the archives
            // were already chosen by interface.
            var filteredArchivedRoamingRecord = (await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<RoamingRecord>(EBigDataType.RoamingRecords, filteredArchivedBigDataArchives.Select(rra => rra.Id)))
                                                                    .Where(rr => (filterRequestDTO.FromDateTime_Utc == null || rr.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc) &&
                                                                             (filterRequestDTO.ToDateTime_Utc == null || rr.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Stored records come first, then archived ones, with no ordering or deduplication.
            return filteredStoredRoamingRecords.Concat(filteredArchivedRoamingRecord);
        }

        #endregion

        #endregion

        #region Archived

        /// <summary>
        /// Loads the roaming records of one archive and returns them in production-time order.
        /// </summary>
        public async Task<IEnumerable<RoamingRecordDTO>> GetArchivedRoamingRecordDTOsAsync(int archiveId)
        {
            var archivedRoamingRecords = await _bigDataArchiveBL.GetArchivedBigDataRecordsAsync<RoamingRecord>(EBigDataType.RoamingRecords, archiveId);
            // Ordering, mapping and colour lookup are deferred until the caller enumerates the
            // result.
            return archivedRoamingRecords.OrderBy(rr => rr.ProductionDateTime_Utc).Select(rr => GetMappedRoamingRecordDTO(rr));
        }

        /// <summary>
        /// Loads roaming records from several archives, using the ids taken from the request
        /// through GetValidIntIds.
        /// </summary>
        public async Task<IEnumerable<RoamingRecordDTO>> GetMultipleArchivedRoamingRecordDTOsAsync(MultipleItemRequestDTO request)
        {
            var archivedRoamingRecords = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<RoamingRecord>(EBigDataType.RoamingRecords, request.GetValidIntIds());
            // Unlike the single-archive method, the records are returned in the order the archive
            // service yields them.
            return archivedRoamingRecords.Select(rr => GetMappedRoamingRecordDTO(rr));
        }

        #endregion

        /// <summary>
        /// Maps a roaming record, then colours each of its top access points by BSSID.
        /// </summary>
        private RoamingRecordDTO GetMappedRoamingRecordDTO(RoamingRecord wirelessInterfaceRecord)
        {
            var roamingRecordDTO = _mapper.Map<RoamingRecordDTO>(wirelessInterfaceRecord);
            // Each access point goes through the shared colour cache, so a BSSID repeated across
            // records is resolved only once. A null BSSID gets an empty colour.
            foreach(var roamingAccessPoint in roamingRecordDTO.TopAccessPoints)
            {
                roamingAccessPoint.BSsidChartColor = GetWirelessInterfaceRecordBSsidChartColor(roamingAccessPoint.BSsid);
            }
            return roamingRecordDTO;
        }

        #endregion
    }
}
