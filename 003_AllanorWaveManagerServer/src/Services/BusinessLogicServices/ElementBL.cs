using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using System;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.DTO.Status;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Element BL.
    /// </summary>
    public class ElementBL : BaseWmServerBL
    {
        private readonly IOperationalRepository _repository;
        private readonly ICollectServiceInterface _collectServiceInterface;

        /// <summary>
        /// Element BL constructor.
        /// </summary>
        /// <param name="applicationContext">The <see cref="ApplicationContext"/>.</param>
        /// <param name="mapper">The <see cref="IMapper"/>.</param>
        /// <param name="logger">The <see cref="ILogger"/>.</param>
        /// <param name="localize">The <see cref="IStringLocalizer"/>.</param>
        /// <param name="repository">The <see cref="IOperationalRepository"/>.</param>
        /// <param name="collectServiceInterface">The <see cref="ICollectServiceInterface"/>.</param>
        public ElementBL(ApplicationContext applicationContext, IMapper mapper, ILogger<ElementBL> logger, IStringLocalizer<ElementBL> localize, IOperationalRepository repository, ICollectServiceInterface collectServiceInterface)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _collectServiceInterface = collectServiceInterface;
        }

        /// <summary>
        /// Get all element <see cref="ElementDTO"/>.
        /// </summary>
        /// <typeparam name="MODEL">The <see cref="Element"/> implementation to search for.</typeparam>
        /// <typeparam name="DTO">The <see cref="ElementDTO"/>.</typeparam>
        /// <returns><see cref="IEnumerable{DTO}"/> with all element <see cref="ElementDTO"/>.</returns>
        public IEnumerable<DTO> GetAllElementDTOs<MODEL, DTO>()
            where MODEL : Element
            where DTO : ElementDTO
        {
            // Deferred query: each DTO is mapped as the sequence is enumerated, so every
            // enumeration maps again, and the repository result is read only then.
            return _repository.GetAll<MODEL>().Select(element => _mapper.Map<DTO>(element));
        }

        /// <summary>
        /// Get element <see cref="ElementDTO"/>.
        /// </summary>
        /// <typeparam name="MODEL">The <see cref="Element"/> implementation to search for.</typeparam>
        /// <typeparam name="DTO">The <see cref="ElementDTO"/>.</typeparam>
        /// <param name="id">The Element indentifier.</param>
        /// <returns>The <see cref="ElementDTO"/>.</returns>
        public DTO GetElementDTO<MODEL, DTO>(int id)
            where MODEL : Element
            where DTO : ElementDTO
        {
            var element = _repository.GetById<MODEL>(id);
            return _mapper.Map<DTO>(element);
        }

        /// <summary>
        /// Get all filtered element <see cref="ElementDTO"/>.
        /// </summary>
        /// <typeparam name="MODEL">The <see cref="Element"/> implementation to search for.</typeparam>
        /// <typeparam name="DTO">The <see cref="ElementDTO"/>.</typeparam>
        /// <param name="filterExpression">The search filter.</param>
        /// <returns><see cref="IEnumerable{DTO}"/> with all element <see cref="ElementDTO"/>.</returns>
        public IEnumerable<DTO> GetFilteredElementDTOs<MODEL, DTO>(Expression<Func<MODEL, bool>> filterExpression)
            where MODEL : Element
            where DTO : ElementDTO
        {
            // The filter expression is passed to the repository as an expression tree, so it is
            // evaluated there; mapping still runs lazily per item.
            return _repository.Where(filterExpression).Select(element => _mapper.Map<DTO>(element));
        }
        
        /// <summary>
        /// Get all element bandwidth item status <see cref="BandwidthItemStatusDTO"/>.
        /// </summary>
        /// <returns><see cref="IEnumerable{BandwidthItemStatusDTO}"/> with all element bandwidth item status <see cref="BandwidthItemStatusDTO"/>.</returns>
        public IEnumerable<BandwidthItemStatusDTO> GetAllBandwidthItemStatusDTOs()
        {
            // Elements without a current bandwidth status map to null and are dropped, so the
            // result can hold fewer items than there are elements. The last Select returns each
            // item unchanged.
            return _repository.GetAll<Element>().Select(element => GetMappedBandwidthItemStatusDTO(element)).Where(ebs => ebs != null).Select(ebs => ebs);
        }

        /// <summary>
        /// Get element bandwitdh item status <see cref="BandwidthItemStatusDTO"/>.
        /// </summary>
        /// <param name="id">The element bandwidth item status indentifier.</param>
        /// <returns>The <see cref="BandwidthItemStatusDTO"/>.</returns>
        public BandwidthItemStatusDTO GetBandwidthItemStatusDTO(int id)
        {
            var element = _repository.GetById<Element>(id);
            return element == null ? null : GetMappedBandwidthItemStatusDTO(element);
        }

        /// <summary>
        /// Get all filtered element bandwidth item status <see cref="BandwidthItemStatusDTO"/>.
        /// </summary>
        /// <param name="filterExpression">The search filter.</param>
        /// <returns><see cref="IEnumerable{BandwidthItemStatusDTO}"/> with all element bandwidth item status <see cref="BandwidthItemStatusDTO"/>.</returns>
        public IEnumerable<BandwidthItemStatusDTO> GetFilteredBandwidthItemStatusDTOs(Expression<Func<Element, bool>> filterExpression)
        {
            // Same null filtering as the unfiltered list: elements that match the filter but have
            // no current bandwidth status are left out.
            return _repository.Where(filterExpression).Select(element => GetMappedBandwidthItemStatusDTO(element)).Where(ebs => ebs != null).Select(ebs => ebs);
        }

        /// <summary>
        /// Map element status <see cref="BandwidthItemStatusDTO"/>.
        /// </summary>
        /// <param name="element">The model <see cref="Element"/> status to map.</param>
        /// <returns>The <see cref="BandwidthItemStatusDTO"/>.</returns>
        public BandwidthItemStatusDTO GetMappedBandwidthItemStatusDTO(Element element)
        {
            // The mapping target does not carry the owning element's id, so ItemId is set by hand
            // afterwards. A null element here throws rather than returning null.
            var bandwidthItemStatusDTO = _mapper.Map<BandwidthItemStatusDTO>(element.CurrentBandwidthStatus);
            if (bandwidthItemStatusDTO != null)
            {
                bandwidthItemStatusDTO.ItemId = element.Id;
            }
            return bandwidthItemStatusDTO;
        }
        /// <summary>
        /// Get all cellular element status <see cref="CellularElementStatusDTO"/>.
        /// </summary>
        /// <returns><see cref="IEnumerable{CellularElementStatusDTO}"/> with all cellular element status <see cref="CellularElementStatusDTO"/>.</returns>
        public IEnumerable<CellularElementStatusDTO> GetAllCellularElementStatusDTOs()
        {
            // Cellular elements with no current status are skipped, so a cellular element can
            // exist and still be absent from this list.
            return _repository.GetAll<CellularElement>().Select(cellularElement => GetMappedCellularElementStatusDTO(cellularElement)).Where(ces => ces != null).Select(ces => ces);
        }

        /// <summary>
        /// Get cellular element status <see cref="CellularElementStatusDTO"/>.
        /// </summary>
        /// <param name="id">The cellular element status indentifier.</param>
        /// <returns>The <see cref="CellularElementStatusDTO"/>.</returns>
        public CellularElementStatusDTO GetCellularElementStatusDTO(int id)
        {
            // The single-item lookups return null for an unknown id instead of passing the
            // repository result to the mapper helper.
            var cellularElement = _repository.GetById<CellularElement>(id);
            return cellularElement == null ? null : GetMappedCellularElementStatusDTO(cellularElement);
        }

        /// <summary>
        /// Get all filtered cellular element status <see cref="CellularElementStatusDTO"/>.
        /// </summary>
        /// <param name="filterExpression">The search filter.</param>
        /// <returns><see cref="IEnumerable{CellularElementStatusDTO}"/> with all cellular element status <see cref="CellularElementStatusDTO"/>.</returns>
        public IEnumerable<CellularElementStatusDTO> GetFilteredCellularElementStatusDTOs(Expression<Func<CellularElement, bool>> filterExpression)
        {
            return _repository.Where(filterExpression).Select(cellularElement => GetMappedCellularElementStatusDTO(cellularElement)).Where(ces => ces != null).Select(ces => ces);
        }

        /// <summary>
        /// Map element status <see cref="CellularElementStatusDTO"/>.
        /// </summary>
        /// <param name="cellularElement">The model <see cref="CellularElement"/> status to map.</param>
        /// <returns>The <see cref="CellularElementStatusDTO"/>.</returns>
        public CellularElementStatusDTO GetMappedCellularElementStatusDTO(CellularElement cellularElement)
        {
            // CellularElementId is set after mapping because the mapped status object alone does
            // not identify its owner. A null cellular element throws here.
            var cellularElementStatusDTO = _mapper.Map<CellularElementStatusDTO>(cellularElement.CurrentStatus);
            if (cellularElementStatusDTO != null)
            {
                cellularElementStatusDTO.CellularElementId = cellularElement.Id;
            }
            return cellularElementStatusDTO;
        }

        /// <summary>
        /// Update chart color async.
        /// </summary>
        /// <param name="elementId">The elementId.</param>
        /// <param name="chartColor">The chart color.</param>
        /// <returns>A <see cref="Task"/> of <see cref="UpdateOperationResponseDTO"/>.</returns>
        public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(int elementId, string chartColor)
        {
            var response = new UpdateOperationResponseDTO();
            try
            {
                // ItemId and the false default are set first so that every return path, including
                // the error path, reports which element was asked for.
                response.ItemId = elementId.ToString();
                response.IsUpdated = false;

                // An unknown id is not an error: the response keeps IsUpdated false with no
                // ErrorMessage and no request is sent.
                var element = _repository.GetById<Element>(elementId);
                if (element != null)
                    response.IsUpdated = (await _collectServiceInterface.UpdateElementChartColorAsync(_applicationContext, new UpdateProductItemChartColorInterServiceRequest
                    {
                        FormattedId = element.FormattedId,
                        ChartColor = chartColor,
                    })).IsUpdated;
            } 
            catch (Exception exception)
            {
                // Any exception, from the lookup or the remote call, is turned into a failed
                // response carrying the exception message instead of being thrown to the caller.
                response.IsUpdated = false;
                response.ErrorMessage = exception.Message;
            } 

            return response;
        }

        /// <summary>
        /// Returns the model itself, not a DTO, for use inside this assembly.
        /// </summary>
        internal MODEL GetElement<MODEL>(int id) where MODEL : Element
        {
            return _repository.GetById<MODEL>(id);
        }
        internal IEnumerable<MODEL> GetFilteredElements<MODEL>(Expression<Func<MODEL, bool>> filterExpression) where MODEL : Element
        {
            // Returns the repository result unmapped and unmaterialised.
            return _repository.Where(filterExpression);
        }
    }
}
