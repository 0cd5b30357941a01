/*
 * Builds chart series of cellular element records for one element or for several at once. Each
 * public method looks up the element through _elementBL and loads records for the requested UTC
 * window. The records come from the live repository and from archive batches found through
 * _bigDataArchiveBL, and the two sets are joined. Records are then ordered by production time and
 * turned into points. Multi-element methods run one batched load over the widest window of all
 * requests, then trim each element's records to its own window in memory. The per-metric
 * multi-element methods build on GetFilteredMultipleCellularElementRecordSerieDTOAsync, so they
 * read mapped DTOs rather than entities.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Takes its dependencies through a primary constructor and passes the context, mapper, logger
    /// and localizer to BaseWmServerBL, which provides the _mapper used below. Between calls the
    /// class keeps only the injected services, so no call depends on an earlier one.
    /// </summary>
    public class CellularElementRecordBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<CellularElementRecordBL> logger,
        IStringLocalizer<CellularElementRecordBL> localize,
        IBigDataRepository repository,
        ElementBL elementBL,
        BigDataArchiveBL bigDataArchiveBL) : BaseWmServerBL(applicationContext, mapper, logger, localize)
    {
        /// <summary>
        /// Supplies the CellularElement metadata (ProductId, ChartColor) that heads each series,
        /// and whether an id names a cellular element at all.
        /// </summary>
        private readonly ElementBL _elementBL = elementBL;
        /// <summary>
        /// Finds the archive batches whose time range overlaps a request, and loads the records
        /// stored in those batches.
        /// </summary>
        private readonly BigDataArchiveBL _bigDataArchiveBL = bigDataArchiveBL;
        /// <summary>
        /// Queries the records that are still in live storage, as opposed to archived ones.
        /// </summary>
        private readonly IBigDataRepository _repository = repository;

        /// <summary>
        /// Returns the full mapped records of one element inside the request window, in ascending
        /// production time. It never returns null. For an id that GetElement does not resolve, the
        /// result carries only the id and an empty Datas, with ProductId and ChartColor left at
        /// their defaults, and no record query is made.
        /// </summary>
        public async Task<CellularElementRecordSerieDTO?> GetFilteredCellularElementRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                // Holds live records followed by archived ones, not in time order. That is why the
                // OrderBy below is needed before mapping.
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                // Example: a live record at 10:05 and an archived one at 09:55 come back as
                // [10:05, 09:55] and leave as [09:55, 10:05], each mapped by AutoMapper through
                // GetMappedCellularElementRecordDTO.
                var cellularElementRecordSerie = new CellularElementRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    CellularElementId = filterRequestDTO.ProductItemId,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => GetMappedCellularElementRecordDTO(cer)).ToList()
                };

                return cellularElementRecordSerie;
            }
            else
            {
                // A missing element yields an empty series instead of an error, so callers can
                // still show the requested id with no points.
                return new CellularElementRecordSerieDTO()
                {
                    CellularElementId = filterRequestDTO.ProductItemId,
                    Datas = new List<CellularElementRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Returns one series per entry of FilteredProductItemRecordRequests, in the same order,
        /// duplicates included. An unresolved id gets an empty series. Records are loaded once for
        /// all ids over the combined window and then split per request. Example: A asks for
        /// 10:00–12:00 and B for 11:00–14:00. The load covers both ids from 10:00 to 14:00, and A
        /// keeps only its own records between 10:00 and 12:00.
        /// </summary>
        public async Task<List<CellularElementRecordSerieDTO>> GetFilteredMultipleCellularElementRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var cellularElementRecordSeries = new List<CellularElementRecordSerieDTO>();

            // Holds every loaded record for all requested ids. Each request below scans the whole
            // set, so the work grows with the number of requests times the number of records.
            var filteredCellularElementRecords = await GetFilteredMultipleCellularElementRecordsAsync(filteredMultipleRequestDTO);

            // GetElement runs once per request inside this loop. The records are shared, and only
            // the element lookup and the trimming are per request.
            filteredMultipleRequestDTO.FilteredProductItemRecordRequests.ForEach(filteredProductItemRecordRequest =>
            {
                var cellularElement = _elementBL.GetElement<CellularElement>(filteredProductItemRecordRequest.ProductItemId);
                if (cellularElement is not null)
                {
                    cellularElementRecordSeries.Add(
                        new CellularElementRecordSerieDTO()
                        {
                            ProductId = cellularElement.ProductId,
                            CellularElementId = filteredProductItemRecordRequest.ProductItemId,
                            ChartColor = cellularElement.ChartColor,
                            Datas = filteredCellularElementRecords
                                .Where(cer => cer.CellularElementId == filteredProductItemRecordRequest.ProductItemId
                                        && (!filteredProductItemRecordRequest.FromDateTime_Utc.HasValue || cer.ProductionDateTime_Utc >= filteredProductItemRecordRequest.FromDateTime_Utc)
                                        && (!filteredProductItemRecordRequest.ToDateTime_Utc.HasValue || cer.ProductionDateTime_Utc <= filteredProductItemRecordRequest.ToDateTime_Utc))
                                .OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => GetMappedCellularElementRecordDTO(cer)).ToList()
                        }
                    );
                }
                else
                {
                    // Keeps the output aligned one-to-one with the requests even when the id is
                    // not a cellular element.
                    cellularElementRecordSeries.Add(
                        new CellularElementRecordSerieDTO()
                        {
                            CellularElementId = filteredProductItemRecordRequest.ProductItemId,
                            Datas = new List<CellularElementRecordDTO>()
                        }
                    );
                }
            });

            return cellularElementRecordSeries;
        }

        /// <summary>
        /// Builds the signal-strength series of one element. Records without Signal_dBm are dropped
        /// first. Each remaining record becomes a point whose value is the dBm when RegisterState
        /// is Registered, and ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE for any other state.
        /// Points are grouped by SIM description and coloured blue for DataSim, red otherwise. The
        /// built series passes through ChartTools.GetUsefulProductItemRecordSerie, and its return
        /// value is the result. An unknown element gets an empty series that skips that step.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredRssiRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                // The null check comes before the register-state test. An unregistered record with
                // no Signal_dBm therefore gives no point at all, while an unregistered record that
                // has a value is plotted at the threshold constant instead of that value.
                filteredCellularElementRecords = filteredCellularElementRecords.Where(cer => cer.Signal_dBm.HasValue);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.Signal_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Signal-strength series for several elements, in request order, built from the mapped
        /// series of GetFilteredMultipleCellularElementRecordSerieDTOAsync. It needs the mapper to
        /// carry Signal_dBm, RegisterState, CurrentSim and ProductionDateTime_Utc over to
        /// CellularElementRecordDTO. Unlike the single-element method, ProductItemType is always
        /// CellularElement, and the empty series of unknown elements also go through
        /// ChartTools.GetUsefulProductItemRecordSerie.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRssiRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                // The source series are already in time order, so the OrderBy here changes nothing
                // but keeps the step explicit. The null filter and threshold substitution match
                // the single-element method.
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(cer => cer.Signal_dBm.HasValue).OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.Signal_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Same pipeline as the signal-strength method but over RSRP_dBm. Records without RSRP_dBm
        /// are dropped. Registered records keep their value, and records in any other state take
        /// ChartTools.NOT_CONNECTED_THRESHOLD_RSRP_VALUE. An unknown element gives an empty series
        /// that is not passed through ChartTools.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredRsrpRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                // Filters on RSRP alone, so a record can count here while being absent from the
                // RSSI or SINR series when only some of its measurements are set.
                filteredCellularElementRecords = filteredCellularElementRecords.Where(cer => cer.RSRP_dBm.HasValue);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.RSRP_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSRP_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Several-element RSRP series derived from the mapped record series. There is one output
        /// per request, ProductItemType is always CellularElement, and each series, empty or not,
        /// passes through ChartTools.GetUsefulProductItemRecordSerie.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRsrpRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(cer => cer.RSRP_dBm.HasValue).OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.RSRP_dBm : ChartTools.NOT_CONNECTED_THRESHOLD_RSRP_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// RSRQ series of one element, using RSRQ_dB. Records without a value are dropped, and
        /// non-registered records take ChartTools.NOT_CONNECTED_THRESHOLD_RSRQ_VALUE. Otherwise it
        /// follows the signal-strength method, including the empty series for an unknown element.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredRsrqRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                filteredCellularElementRecords = filteredCellularElementRecords.Where(cer => cer.RSRQ_dB.HasValue);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.RSRQ_dB : ChartTools.NOT_CONNECTED_THRESHOLD_RSRQ_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Several-element RSRQ series over the mapped record series, one per request. It needs
        /// RSRQ_dB to be mapped onto CellularElementRecordDTO.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleRsrqRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(cer => cer.RSRQ_dB.HasValue).OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.RSRQ_dB : ChartTools.NOT_CONNECTED_THRESHOLD_RSRQ_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// SINR series of one element, using SINR_dB and
        /// ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE for non-registered records, with the same
        /// filtering, grouping and colouring as the other signal metrics.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredSinrRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                filteredCellularElementRecords = filteredCellularElementRecords.Where(cer => cer.SINR_dB.HasValue);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.SINR_dB : ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Several-element SINR series over the mapped record series, one per request. It needs
        /// SINR_dB to be mapped onto CellularElementRecordDTO.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleSinrRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(cer => cer.SINR_dB.HasValue).OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.RegisterState == ERegisterState.Registered ? cer.SINR_dB : ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Data-volume series of one element. Records without DataCount are dropped and the rest
        /// plot DataCount as stored. No register-state substitution is done here, so an
        /// unregistered record with a count still shows that count.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredDataVolumeRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                // Example: records with DataCount 120, null and 0 give two points, 120 and 0,
                // because only a missing value is excluded.
                filteredCellularElementRecords = filteredCellularElementRecords.Where(cer => cer.DataCount.HasValue);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.DataCount,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Several-element data-volume series over the mapped record series, one per request. It
        /// needs DataCount to be mapped and plots it unchanged.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleDataVolumeRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.Where(cer => cer.DataCount.HasValue).OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = cer.DataCount,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// SIM-usage series of one element. There is no value filter, so every record in the window
        /// yields a point. The value is the integer of the CurrentSim enum, and the identifier and
        /// colour follow the same SIM as the other series.
        /// </summary>
        public async Task<ProductItemRecordSerieDTO?> GetFilteredSimRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            var cellularElement = _elementBL.GetElement<CellularElement>(filterRequestDTO.ProductItemId);
            if (cellularElement is not null)
            {
                var filteredCellularElementRecords = await GetFilteredCellularElementRecordsAsync(filterRequestDTO);

                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = cellularElement.ProductId,
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    ChartColor = cellularElement.ChartColor,
                    Datas = filteredCellularElementRecords.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = (int)cer.CurrentSim,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };

                return ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie);
            }
            else
            {
                return new ProductItemRecordSerieDTO()
                {
                    ProductItemId = filterRequestDTO.ProductItemId,
                    ProductItemType = filterRequestDTO.ProductItemType,
                    Datas = new List<ProductItemRecordDTO>()
                };
            }
        }

        /// <summary>
        /// Several-element SIM-usage series over the mapped record series, one per request, with
        /// every record kept and the value taken as the integer of CurrentSim.
        /// </summary>
        public async Task<List<ProductItemRecordSerieDTO>> GetFilteredMultipleSimRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            var productItemRecordSeries = new List<ProductItemRecordSerieDTO>();

            var filteredCellularElementRecordSeries = await GetFilteredMultipleCellularElementRecordSerieDTOAsync(filteredMultipleRequestDTO);

            filteredCellularElementRecordSeries.ForEach(filteredRecordSerie =>
            {
                var productItemRecordSerie = new ProductItemRecordSerieDTO()
                {
                    ProductId = filteredRecordSerie.ProductId,
                    ProductItemId = filteredRecordSerie.CellularElementId,
                    ProductItemType = EProductItemType.CellularElement,
                    ChartColor = filteredRecordSerie.ChartColor,
                    Datas = filteredRecordSerie.Datas.OrderBy(cer => cer.ProductionDateTime_Utc).Select(cer => new ProductItemRecordDTO()
                    {
                        DateTime_Utc = cer.ProductionDateTime_Utc,
                        Value = (int)cer.CurrentSim,
                        SerieIdentifier = cer.CurrentSim.GetDescription(),
                        SerieChartColor = cer.CurrentSim == ECurrentSim.DataSim ? "#0b57d0" : "#ff0000",
                    }).ToList(),
                    IsDataAggregated = false,
                };
                productItemRecordSeries.Add(ChartTools.GetUsefulProductItemRecordSerie(productItemRecordSerie));
            });

            return productItemRecordSeries;
        }

        /// <summary>
        /// Maps one entity with the base class's AutoMapper instance. It needs a
        /// CellularElementRecord to CellularElementRecordDTO map to be configured.
        /// </summary>
        private CellularElementRecordDTO GetMappedCellularElementRecordDTO(CellularElementRecord cellularElementRecord)
           => _mapper.Map<CellularElementRecordDTO>(cellularElementRecord);

        // Méthode du filtrage des CellularElementsRecords avec Filtre DateTime --> Les données stockées et celles archivées
        private async Task<IEnumerable<CellularElementRecord>> GetFilteredCellularElementRecordsAsync(FilteredProductItemRecordRequestDTO filterRequestDTO)
        {
            // Live records of this element with both bounds inclusive. A missing From or To
            // removes that side of the test, and with neither bound every record of the element is
            // returned.
            var filteredStoredCellularElementsRecords = await _repository.WhereAsync<CellularElementRecord>(cer => filterRequestDTO.ProductItemId == cer.CellularElementId
                                                                                        && (!filterRequestDTO.FromDateTime_Utc.HasValue
                                                                                            || cer.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc)
                                                                                        && (!filterRequestDTO.ToDateTime_Utc.HasValue
                                                                                            || cer.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc));

            // Selects archive batches for this element whose range overlaps the window. The
            // comparisons are strict, so a batch whose ToDateTime_Utc equals the request From, or
            // whose FromDateTime_Utc equals the request To, is not loaded. A batch with a null
            // ProductItemId never matches the id comparison.
            var filteredCellularElementArchiveds = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.CellularElementRecords
                                                                                                         && filterRequestDTO.ProductItemId == bda.ProductItemId
                                                                                                         && (!filterRequestDTO.FromDateTime_Utc.HasValue || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc.Value)
                                                                                                         && (!filterRequestDTO.ToDateTime_Utc.HasValue || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc.Value));

            // Loads the records of all selected batches in a single call by batch Id. A batch is
            // loaded whole, so it can hold records outside the requested window.
            var filteredStoredCellularElementsCenterOpeningHoursArchived = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<CellularElementRecord>(EBigDataType.CellularElementRecords,
                                                                                        filteredCellularElementArchiveds.Select(cera => cera.Id));

            // Trims the archived records to the same inclusive window as the live query. The
            // element id is not checked here; it rests on the batch having been selected by
            // ProductItemId.
            var filteredStoredCellularElementsCenterOpeningHoursArchivedByDateTime = filteredStoredCellularElementsCenterOpeningHoursArchived
                                                                            .Where(cer => (!filterRequestDTO.FromDateTime_Utc.HasValue || cer.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value)
                                                                                    && (!filterRequestDTO.ToDateTime_Utc.HasValue || cer.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));

            // Live records come first, then archived ones, and nothing is de-duplicated: a record
            // present in both sources appears twice. Callers sort by time, because this sequence
            // is not chronological.
            var fullFilteredCellularElementsCenterOpeningHours = filteredStoredCellularElementsRecords.Concat(filteredStoredCellularElementsCenterOpeningHoursArchivedByDateTime);

            return fullFilteredCellularElementsCenterOpeningHours;
        }

        // Méthode du filtrage des CellularElementsRecords avec Filtre DateTime --> Les données stockées et celles archivées Mais avec FilteredMultiple 
        private async Task<IEnumerable<CellularElementRecord>> GetFilteredMultipleCellularElementRecordsAsync(FilteredMultipleProductItemRecordRequestDTO filteredMultipleRequestDTO)
        {
            // A request without a bound leaves that side of the combined window open; otherwise
            // Min and Max give the widest bounds, and on an empty request list they return null.
            var minDateTimeFrom = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => !filteredProductItemRecordRequest.FromDateTime_Utc.HasValue)
                ? null
                : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Min(filteredProductItemRecordRequest => filteredProductItemRecordRequest.FromDateTime_Utc);
            var maxDateTimeTo = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Any(filteredProductItemRecordRequest => !filteredProductItemRecordRequest.ToDateTime_Utc.HasValue)
                ? null
                : filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Max(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ToDateTime_Utc);
            // A deferred sequence that is enumerated again by every Contains call in the
            // predicates below. Duplicate ids in the requests do not change what matches.
            var allProductItemIds = filteredMultipleRequestDTO.FilteredProductItemRecordRequests.Select(filteredProductItemRecordRequest => filteredProductItemRecordRequest.ProductItemId);

            // One live query for all requested ids over the widest window. Example: requests A
            // 10:00–12:00 and B 11:00–14:00 load both ids from 10:00 to 14:00, so A's records from
            // 12:00 to 14:00 are loaded here and dropped later by the per-request filter.
            var filteredStoredCellularElementsRecords = await _repository.WhereAsync<CellularElementRecord>(cer => allProductItemIds.Contains(cer.CellularElementId)
                                                                                                                    && (!minDateTimeFrom.HasValue || cer.ProductionDateTime_Utc >= minDateTimeFrom)
                                                                                                                    && (!maxDateTimeTo.HasValue || cer.ProductionDateTime_Utc <= maxDateTimeTo));

            // Same overlap rule as the single-element query with strict bounds, but batches
            // without a ProductItemId are first excluded explicitly, so .Value is read only when
            // an id is present.
            var filteredCellularElementArchiveds = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.CellularElementRecords
                                                                                                        && bda.ProductItemId.HasValue 
                                                                                                        && allProductItemIds.Contains(bda.ProductItemId.Value)
                                                                                                        && (!minDateTimeFrom.HasValue || bda.ToDateTime_Utc > minDateTimeFrom.Value)
                                                                                                        && (!maxDateTimeTo.HasValue || bda.FromDateTime_Utc < maxDateTimeTo.Value));

            // Loads every selected batch's records in one call. Records of ids or times outside
            // the requests can be included, and the per-request filter in the caller removes them.
            var filteredStoredCellularElementsRecordsArchived = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<CellularElementRecord>(EBigDataType.CellularElementRecords,
                                                                                        filteredCellularElementArchiveds.Select(cera => cera.Id));

            // Trims archived records to the combined window only. The per-element and per-request
            // bounds are applied later, in GetFilteredMultipleCellularElementRecordSerieDTOAsync.
            var filteredStoredCellularElementsCenterOpeningHoursArchivedByDateTime = filteredStoredCellularElementsRecordsArchived
                                                                                .Where(cer => (!minDateTimeFrom.HasValue || cer.ProductionDateTime_Utc >= minDateTimeFrom.Value)
                                                                                        && (!maxDateTimeTo.HasValue || cer.ProductionDateTime_Utc <= maxDateTimeTo.Value));

            // Live records followed by archived ones, neither sorted nor de-duplicated, for all
            // requested ids together.
            var fullFilteredCellularElementsCenterOpeningHours = filteredStoredCellularElementsRecords.Concat(filteredStoredCellularElementsCenterOpeningHoursArchivedByDateTime);

            return fullFilteredCellularElementsCenterOpeningHours;
        }

    }
}
