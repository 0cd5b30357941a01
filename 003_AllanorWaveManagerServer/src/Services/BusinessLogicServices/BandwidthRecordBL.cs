/*
 * Builds chart-ready time series of bandwidth records for wireless interfaces and elements. Each
 * request is answered by merging records still held in the big-data repository with records loaded
 * back from matching archives, all clipped to the requested UTC window. A lookup through the
 * wireless-interface or element logic supplies the product id and chart colour, and an item that
 * is not found yields a series with no data. The multi-item path loads records for all requests in
 * one combined pass and then splits them per request. The per-metric methods reduce a full record
 * series to one value per timestamp and hand it to ChartTools.
 */
using System.Linq.Expressions;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;

using AutoMapper;

using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;


namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// The sixteen metric methods come in eight single/multiple pairs that differ only in which
    /// BandwidthRecordDTO property becomes the point value: RXSpeed_Bs, TXSpeed_Bs, RXProcessed_Ps,
    /// TXProcessed_Ps, RXDropped_Ps, TXDropped_Ps, RXError_Ps and TXError_Ps. Each of them gets its
    /// data through either GetFilteredBandwidthRecordSerieDTOAsync or
    /// GetFilteredMultipleBandwidthRecordSerieDTOAsync.
    /// </summary>
    public class BandwidthRecordBL : BaseWmServerBL
    {
        #region Fields
        /// <summary>
        /// Looks up a wireless interface by id so its ProductId and ChartColor can be copied into a
        /// series. It is used only when the request's item type is WirelessInterface.
        /// </summary>
        private readonly WirelessInterfaceBL _wirelessInterfaceBL;
        /// <summary>
        /// Looks up an element by id for every request whose type is not WirelessInterface,
        /// supplying the same ProductId and ChartColor fields.
        /// </summary>
        private readonly ElementBL _elementBL;
        /// <summary>
        /// Finds the archives whose time span overlaps a request and loads the bandwidth records
        /// stored in them. Records held there are returned alongside repository records.
        /// </summary>
        private readonly BigDataArchiveBL _bigDataArchiveBL;

        /// <summary>
        /// Source of the bandwidth records that are not in archives. It is queried with the
        /// request's item id, item type and time window.
        /// </summary>
        private readonly IBigDataRepository _repository;
        #endregion


        #region Ctor(s) & initializer(s)
        /// <summary>
        /// All collaborators arrive by injection. The first four go to the base class, and the rest
        /// are kept for the item lookups and record loads below.
        /// </summary>
        public BandwidthRecordBL(ApplicationContext applicationContext,
                                 IMapper mapper,
                                 ILogger<BandwidthRecordBL> logger,
                                 IStringLocalizer<BandwidthRecordBL> localize,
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


        #region Methods
        /// <summary>
        /// Returns one series for one item. The item is looked up first, and records are loaded
        /// only when it exists, so an unknown id makes no record query and falls through to the
        /// empty series at the end. For example, a WirelessInterface request for id 12 when no
        /// interface 12 exists returns ProductItemId 12 and its type, leaves ProductId and
        /// ChartColor unset, and gives an empty Datas list.
        /// </summary>
        public async Task<BandwidthRecordSerieDTO> GetFilteredBandwidthRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // Only WirelessInterface is handled separately. Every other EProductItemType value is
            // resolved as an element in the else branch.
            if (filterRequestDTO.ProductItemType == EProductItemType.WirelessInterface)
            {
                // FirstOrDefault takes the first interface matching the id, or null when none
                // matches, and the check below depends on that.
                var selectedWirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filterRequestDTO.ProductItemId)
                                                                    .FirstOrDefault();

                if (selectedWirelessInterface is not null)
                {
                    // Loads stored and archived records already restricted to the request's id,
                    // type and From/To window, with both bounds inclusive.
                    var allRecords = await GetFilteredBandwidthRecordsAsync(filterRequestDTO);

                    // Item identity comes from the request, while ProductId and ChartColor come
                    // from the looked-up interface. Datas is sorted ascending by
                    // ProductionDateTime_Utc before each record is mapped, because the loaded
                    // records arrive in no set order.
                    return new BandwidthRecordSerieDTO
                    {
                        ProductId = selectedWirelessInterface.ProductId,
                        ProductItemId = filterRequestDTO.ProductItemId,
                        ProductItemType = filterRequestDTO.ProductItemType,
                        ChartColor = selectedWirelessInterface.ChartColor,
                        Datas = allRecords.OrderBy(br => br.ProductionDateTime_Utc)
                                          .Select(br => GetMappedBandwidthRecordDTO(br))
                                          .ToList()
                    };
                }
            }
            else
            {
                // The element branch mirrors the wireless one, using the element lookup for
                // ProductId and ChartColor.
                var selectedElement = _elementBL.GetFilteredElements<Element>(e => e.Id == filterRequestDTO.ProductItemId)
                                                .FirstOrDefault();

                if (selectedElement is not null)
                {
                    var allRecords = await GetFilteredBandwidthRecordsAsync(filterRequestDTO);

                    // Same ordering and mapping as the wireless branch. For example, records
                    // produced at 10:05 and 10:00 end up in Datas in the order 10:00, 10:05.
                    return new BandwidthRecordSerieDTO
                    {
                        ProductId = selectedElement.ProductId,
                        ProductItemId = filterRequestDTO.ProductItemId,
                        ProductItemType = filterRequestDTO.ProductItemType,
                        ChartColor = selectedElement.ChartColor,
                        Datas = allRecords.OrderBy(br => br.ProductionDateTime_Utc)
                                          .Select(br => GetMappedBandwidthRecordDTO(br))
                                          .ToList()
                    };
                }
            }

            // Reached when the looked-up item is missing in either branch. It echoes the request's
            // id and type with an empty Datas list and leaves ProductId and ChartColor at their
            // defaults.
            return new BandwidthRecordSerieDTO
            {
                ProductItemId = filterRequestDTO.ProductItemId,
                ProductItemType = filterRequestDTO.ProductItemType,
                Datas = new List<BandwidthRecordDTO>()
            };
        }

        /// <summary>
        /// Builds one series per request, in request order, from a single combined record load
        /// rather than one load per item. Every branch adds exactly one entry, so the output count
        /// equals the input count: a request whose item is not found still adds an empty series,
        /// and duplicate requests add duplicate series. With no requests, the loop adds nothing and
        /// an empty list is returned.
        /// </summary>
        public async Task<List<BandwidthRecordSerieDTO>> GetFilteredMultipleBandwidthRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var bandwidthRecordSeries = new List<BandwidthRecordSerieDTO>();

            // The loaded set covers every requested id and type over the widest combined window,
            // so it can hold records that a given request did not ask for. The Where clauses
            // inside the loop cut it back to each request's own id, type and window.
            var filteredBandwidthRecords = await GetFilteredMultipleBandwidthRecordsAsync(filteredMultipleRequestDTO);
            // List.ForEach runs the body synchronously for each request in list order, so the
            // series are appended in that same order before the method returns.
            filteredMultipleRequestDTO.FilteredProductItemRecordRequests.ForEach(filteredProductItemRecordRequest =>
            {
                // As in the single-item method, any type other than WirelessInterface is handled
                // as an element.
                if (filteredProductItemRecordRequest.ProductItemType == EProductItemType.WirelessInterface)
                {
                    // The item lookup runs once per request inside the loop, unlike the records,
                    // which were loaded once above.
                    var selectedWirelessInterface = _wirelessInterfaceBL.GetFilteredWirelessItems<WirelessInterface>(wi => wi.Id == filteredProductItemRecordRequest.ProductItemId)
                                                                        .FirstOrDefault();

                    if (selectedWirelessInterface is not null)
                    {
                        // Per-request filter: id and type must both match, and From and To apply
                        // inclusively only when set. For example, if the combined set holds
                        // records for id 5 at 08:30, 10:00 and 11:30, a request for id 5 from
                        // 09:00 to 11:00 keeps only the 10:00 record, which is then sorted and
                        // mapped.
                        bandwidthRecordSeries.Add(new BandwidthRecordSerieDTO
                        {
                            ProductId = selectedWirelessInterface.ProductId,
                            ProductItemId = filteredProductItemRecordRequest.ProductItemId,
                            ProductItemType = filteredProductItemRecordRequest.ProductItemType,
                            ChartColor = selectedWirelessInterface.ChartColor,
                            Datas = filteredBandwidthRecords.Where(br => br.ProductItemId == filteredProductItemRecordRequest.ProductItemId &&
                                                                         br.ProductItemType == filteredProductItemRecordRequest.ProductItemType &&
                                                                         (filteredProductItemRecordRequest.FromDateTime_Utc is null || br.ProductionDateTime_Utc >= filteredProductItemRecordRequest.FromDateTime_Utc) &&
                                                                         (filteredProductItemRecordRequest.ToDateTime_Utc is null || br.ProductionDateTime_Utc <= filteredProductItemRecordRequest.ToDateTime_Utc))
                                                            .OrderBy(br => br.ProductionDateTime_Utc)
                                                            .Select(br => GetMappedBandwidthRecordDTO(br))
                                                            .ToList()
                        });
                    }
                    else
                    {
                        // A missing interface still gets an entry carrying only the request's id
                        // and type and an empty Datas list, which keeps the output aligned
                        // one-to-one with the requests.
                        bandwidthRecordSeries.Add(new BandwidthRecordSerieDTO
                        {
                            ProductItemId = filteredProductItemRecordRequest.ProductItemId,
                            ProductItemType = filteredProductItemRecordRequest.ProductItemType,
                            Datas = new List<BandwidthRecordDTO>()
                        });
                    }
                }
                else
                {
                    // Element lookup for the non-wireless case, again performed once per request.
                    var selectedElement = _elementBL.GetFilteredElements<Element>(e => e.Id == filteredProductItemRecordRequest.ProductItemId)
                                                    .FirstOrDefault();

                    if (selectedElement is not null)
                    {
                        // Same filtering, ordering and mapping as the wireless branch, with
                        // ProductId and ChartColor taken from the element.
                        bandwidthRecordSeries.Add(new BandwidthRecordSerieDTO
                        {
                            ProductId = selectedElement.ProductId,
                            ProductItemId = filteredProductItemRecordRequest.ProductItemId,
                            ProductItemType = filteredProductItemRecordRequest.ProductItemType,
                            ChartColor = selectedElement.ChartColor,
                            Datas = filteredBandwidthRecords.Where(br => br.ProductItemId == filteredProductItemRecordRequest.ProductItemId &&
                                                                         br.ProductItemType == filteredProductItemRecordRequest.ProductItemType &&
                                                                         (filteredProductItemRecordRequest.FromDateTime_Utc is null || br.ProductionDateTime_Utc >= filteredProductItemRecordRequest.FromDateTime_Utc) &&
                                                                         (filteredProductItemRecordRequest.ToDateTime_Utc is null || br.ProductionDateTime_Utc <= filteredProductItemRecordRequest.ToDateTime_Utc))
                                                            .OrderBy(br => br.ProductionDateTime_Utc)
                                                            .Select(br => GetMappedBandwidthRecordDTO(br))
                                                            .ToList()
                        });
                    }
                    else
                    {
                        // A missing element gets a placeholder series with empty Datas, as in the
                        // wireless branch.
                        bandwidthRecordSeries.Add(new BandwidthRecordSerieDTO
                        {
                            ProductItemId = filteredProductItemRecordRequest.ProductItemId,
                            ProductItemType = filteredProductItemRecordRequest.ProductItemType,
                            Datas = new List<BandwidthRecordDTO>()
                        });
                    }
                }
            });

            return bandwidthRecordSeries;
        }

        /// <summary>
        /// Reduces the full bandwidth series to receive-speed points. Each record becomes one
        /// ProductItemRecordDTO carrying its production time and RXSpeed_Bs. Identity fields and
        /// colour are copied unchanged, so an unknown item yields an empty point list with
        /// ProductId and ChartColor unset.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXSpeedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            // IsDataAggregated is false because each point is taken straight from one record, and
            // nothing in this method merges records. Points are sorted ascending by time: records
            // at 10:05 and 10:00 become points in the order 10:00, 10:05.
            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.RXSpeed_Bs
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            // The raw series built above is passed in, and the object returned by
            // ChartTools.GetUsefulProductItemRecordSerie, not the raw series, goes back to the
            // caller.
            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item receive speed. It reuses the combined load, then converts each bandwidth
        /// series into a point series in the same order, giving one output per request.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRXSpeedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            // Series for items that were not found have empty Datas and pass through the
            // conversion below as empty point lists.
            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.RXSpeed_Bs
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                // Each converted series goes through ChartTools before it is added, so every entry
                // in the returned list is a ChartTools result.
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Transmit-speed counterpart of the receive-speed method. The only difference is that the
        /// point value is TXSpeed_Bs.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXSpeedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            // For example, a record produced at 10:00 with TXSpeed_Bs 2000 becomes the point
            // (10:00, 2000).
            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.TXSpeed_Bs
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            // As with the other metrics, callers receive the ChartTools result.
            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item transmit speed: one ChartTools-processed series per request, with values from
        /// TXSpeed_Bs.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleTXSpeedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                // Identity, colour and ordering carry over unchanged from the bandwidth series.
                // Only the value property is chosen here.
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.TXSpeed_Bs
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Receive processed series with values from RXProcessed_Ps. The lookup, loading and
        /// empty-item behaviour are the same as in the speed methods.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXProcessedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            // The bandwidth series is already sorted by time, and sorting again by the same key
            // keeps each point list chronological whatever order Datas holds.
            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.RXProcessed_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item RXProcessed_Ps series, built from a single combined load and returned in
        /// request order.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRXProcessedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.RXProcessed_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Transmit counterpart using TXProcessed_Ps. A further metric would follow the same
        /// single/multiple pattern, changing only the property read into Value.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXProcessedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            // For example, records at 09:00 and 09:10 with TXProcessed_Ps 40 and 55 give the
            // points (09:00, 40) and (09:10, 55).
            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.TXProcessed_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item TXProcessed_Ps series. Every request, whether its item is found or not,
        /// yields one entry.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleTXProcessedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.TXProcessed_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Receive dropped series, with values from RXDropped_Ps.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXDroppedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            // A record whose RXDropped_Ps is zero still becomes a point with Value zero, since
            // nothing in this method filters points by value.
            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.RXDropped_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item RXDropped_Ps series, in request order.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRXDroppedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.RXDropped_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Transmit dropped series, with values from TXDropped_Ps.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXDroppedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.TXDropped_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item TXDropped_Ps series, one per request.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleTXDroppedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.TXDropped_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Receive error series, with values from RXError_Ps.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXErrorRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.RXError_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item RXError_Ps series, one per request, each passed through ChartTools.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRXErrorRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.RXError_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Transmit error series, with values from TXError_Ps. This method and its multi-item pair
        /// are the last of the metric methods.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXErrorRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filteredProductItemRecordRequestDTO)
        {
            var filteredBandwidthRecordSerie = await GetFilteredBandwidthRecordSerieDTOAsync(filteredProductItemRecordRequestDTO);

            var productItemRecordSerie = new ProductItemRecordSerieDTO
            {
                ProductId = filteredBandwidthRecordSerie.ProductId,
                ProductItemId = filteredBandwidthRecordSerie.ProductItemId,
                ProductItemType = filteredBandwidthRecordSerie.ProductItemType,
                ChartColor = filteredBandwidthRecordSerie.ChartColor,
                Datas = filteredBandwidthRecordSerie.Datas
                                                    .OrderBy(br => br.ProductionDateTime_Utc)
                                                    .Select(br => new ProductItemRecordDTO
                                                    {
                                                        DateTime_Utc = br.ProductionDateTime_Utc,
                                                        Value = br.TXError_Ps
                                                    })
                                                    .ToList(),

                IsDataAggregated = false
            };

            return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
        }

        /// <summary>
        /// Multi-item TXError_Ps series, in request order.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleTXErrorRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleProductItemRecordRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredMultipleBandwidthRecordSeries = await GetFilteredMultipleBandwidthRecordSerieDTOAsync(filteredMultipleProductItemRecordRequestDTO);
            filteredMultipleBandwidthRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.ProductItemId,
                    ProductItemType = filteredRecordSerie.ProductItemType,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas
                                               .OrderBy(br => br.ProductionDateTime_Utc)
                                               .Select(br => new ProductItemRecordDTO
                                               {
                                                   DateTime_Utc = br.ProductionDateTime_Utc,
                                                   Value = br.TXError_Ps
                                               })
                                               .ToList(),

                    IsDataAggregated = false
                };

                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }


        /// <summary>
        /// Converts one stored or archived BandwidthRecord to its DTO through AutoMapper. Both
        /// series builders send every record through here, so the configured
        /// BandwidthRecord-to-BandwidthRecordDTO mapping decides the fields the metric methods
        /// read.
        /// </summary>
        private BandwidthRecordDTO GetMappedBandwidthRecordDTO(BandwidthRecord record) => _mapper.Map<BandwidthRecordDTO>(record);

        /// <summary>
        /// Gathers all bandwidth records for one item and window from two sources: the repository
        /// and the archives that overlap the window. Both sources apply the same inclusive bounds,
        /// so a record produced exactly at FromDateTime_Utc or ToDateTime_Utc is included. A null
        /// bound leaves that side open.
        /// </summary>
        private async Task<IEnumerable<BandwidthRecord>> GetFilteredBandwidthRecordsAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // The repository predicate requires id, type and window to match together. A null From
            // or To removes that bound.
            var filteredStoredBandwidthRecords = await _repository.WhereAsync<BandwidthRecord>(br => br.ProductItemId == filterRequestDTO.ProductItemId &&
                                                                                                     br.ProductItemType == filterRequestDTO.ProductItemType &&
                                                                                                     (filterRequestDTO.FromDateTime_Utc == null || br.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc) &&
                                                                                                     (filterRequestDTO.ToDateTime_Utc == null || br.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Archives are chosen by data type, item id, item type and overlap of their own span
            // with the window, using strict comparisons. For example, for a window of 10:00 to
            // 12:00, an archive spanning 09:00 to 11:00 is kept and one spanning 07:00 to 09:00 is
            // dropped. With no bounds, every bandwidth archive for the item is kept.
            var filteredArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.BandwidthRecords &&
                                                                                       bda.ProductItemId == filterRequestDTO.ProductItemId &&
                                                                                       bda.ProductItemType == filterRequestDTO.ProductItemType &&
                                                                                       (!filterRequestDTO.FromDateTime_Utc.HasValue || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc.Value) &&
                                                                                       (!filterRequestDTO.ToDateTime_Utc.HasValue || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc.Value));

            // Loads the records of all chosen archives in one call, identified by archive id.
            var filteredArchivedBandwidthRecords = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<BandwidthRecord>(EBigDataType.BandwidthRecords,
                                                                                                                                   filteredArchives.Select(bra => bra.Id));

            // An archive can extend beyond the window, so its records are clipped again
            // inclusively. From the 09:00 to 11:00 archive above, only records from 10:00 to 11:00
            // remain.
            filteredArchivedBandwidthRecords = filteredArchivedBandwidthRecords.Where(br => (!filterRequestDTO.FromDateTime_Utc.HasValue || br.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                                                                                            (!filterRequestDTO.ToDateTime_Utc.HasValue || br.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));

            // Concat yields repository records before archived ones without sorting, which is why
            // the callers order by ProductionDateTime_Utc.
            return filteredStoredBandwidthRecords.Concat(filteredArchivedBandwidthRecords);
        }

        /// <summary>
        /// Loads records for several requests in one pass: one repository query and one archive
        /// load covering all their ids, all their types and a merged window. The caller then splits
        /// the result per request.
        /// </summary>
        private async Task<IEnumerable<BandwidthRecord>> GetFilteredMultipleBandwidthRecordsAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            // Any request without a From leaves the combined window open at the start; otherwise
            // the earliest From is used. For example, From values {null, 10:00, 08:00} give no
            // lower bound.
            var minDateTimeFrom = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => filteredProductItemRecordRequest.FromDateTime_Utc is null)
                ? null
                : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Min(filteredProductItemRecordRequest => filteredProductItemRecordRequest.FromDateTime_Utc);
            // Likewise any request without a To leaves no upper bound. For example, To values
            // {12:00, null, 14:00} give no upper bound, and {12:00, 14:00} give 14:00.
            var maxDateTimeTo = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ToDateTime_Utc is null)
                ? null
                : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Max(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ToDateTime_Utc);

            // The id and type sets are matched independently, so a record passes when its id is
            // any requested id and its type is any requested type. The caller's per-request filter
            // narrows this back down.
            var allProductItemIds = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Select(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ProductItemId);
            var allProductItemTypes = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Select(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ProductItemType);

            // Repository query with the merged window. With requests of 08:00 to 09:00 and 11:00
            // to 12:00, the bounds become 08:00 and 12:00, so a record at 10:00 is loaded too and
            // later dropped by the per-request filter.
            var filteredStoredBandwidthRecords = await _repository.WhereAsync<BandwidthRecord>(br => allProductItemIds.Contains(br.ProductItemId) &&
                                                                                                     allProductItemTypes.Contains(br.ProductItemType) &&
                                                                                                     (!minDateTimeFrom.HasValue || br.ProductionDateTime_Utc >= minDateTimeFrom) &&
                                                                                                     (!maxDateTimeTo.HasValue || br.ProductionDateTime_Utc <= maxDateTimeTo));

            // The null check comes before the (int) cast, so the cast is reached only for archives
            // that have a ProductItemId. Archives are then matched on data type, item id and
            // overlap with the merged window.
            var filteredArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.BandwidthRecords &&
                                                                                       bda.ProductItemId != null &&
                                                                                       allProductItemIds.Contains((int)bda.ProductItemId) &&
                                                                                       (!minDateTimeFrom.HasValue || bda.ToDateTime_Utc > minDateTimeFrom.Value) &&
                                                                                       (!maxDateTimeTo.HasValue || bda.FromDateTime_Utc < maxDateTimeTo.Value));

            // Loads the archived records of every chosen archive in one call.
            var filteredArchivedBandwidthRecords = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<BandwidthRecord>(EBigDataType.BandwidthRecords,
                                                                                                                                   filteredArchives.Select(bra => bra.Id));

            // Clips the archived records inclusively to the merged window, in the same way the
            // single-item path clips to its own window.
            filteredArchivedBandwidthRecords = filteredArchivedBandwidthRecords.Where(wir => (!minDateTimeFrom.HasValue || wir.ProductionDateTime_Utc >= minDateTimeFrom.Value) &&
                                                                                                  (!maxDateTimeTo.HasValue || wir.ProductionDateTime_Utc <= maxDateTimeTo.Value));

            // Returns repository records first and archived records after them, unsorted. Ordering
            // happens per request in the caller.
            return filteredStoredBandwidthRecords.Concat(filteredArchivedBandwidthRecords);
        }
        #endregion
    }
}
