/*
 * Serves bandwidth record series over HTTP as POST endpoints that pass their filter request
 * straight to BandwidthRecordBL and return its result unchanged. Endpoints come in pairs: a
 * "filtered" route takes a FilteredProductItemRecordRequestDTO and returns one series, and a
 * "filtered/multiple" route takes a FilteredMultipleProductItemRecordRequestDTO and returns a
 * collection of series. The controller keeps no state beyond the injected service, so calls can
 * arrive in any order. Every endpoint requires the Policies.IsViewer policy.
 */
using Allanor.WaveManager.Shared.Policies;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "BandwidthRecord", so the routes below sit under
    /// api/BandwidthRecord. [ApiController] binds each complex parameter from the JSON body and
    /// answers 400 when model validation fails, before the action runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class BandwidthRecordController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor and only read afterwards; every action delegates through it.
        /// </summary>
        readonly private BandwidthRecordBL _bandwidthRecordBL;

        /// <summary>
        /// Supplied by ASP.NET Core dependency injection, so BandwidthRecordBL must be registered
        /// in the service container or the controller cannot be created.
        /// </summary>
        public BandwidthRecordController(BandwidthRecordBL bandwidthRecordBL)
        {
            this._bandwidthRecordBL = bandwidthRecordBL;
        }

        /// <summary>
        /// This base pair is the only one that returns BandwidthRecordSerieDTO; every prefixed pair
        /// below returns ProductItemRecordSerieDTO.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<BandwidthRecordSerieDTO> GetFilteredBandwidthRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredBandwidthRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        /// <summary>
        /// The URL comes from the attribute template, not the method name, so renaming this action
        /// leaves api/BandwidthRecord/filtered/multiple unchanged.
        /// </summary>
        [HttpPost("filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<BandwidthRecordSerieDTO>> GetFilteredMultipleBandwidthRecordSerieDTOAsunc(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleBandwidthRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        /// <summary>
        /// Each measure from here on puts its own prefix in front of the same two routes, for
        /// example POST api/BandwidthRecord/RXSpeed/filtered. The request types are the same as in
        /// the base pair, so one filter body can be posted to any prefix.
        /// </summary>
        [HttpPost("RXSpeed/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXSpeedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredRXSpeedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        /// <summary>
        /// The awaited result is returned as is, with no paging or reshaping at this layer, so
        /// changes to series content belong in BandwidthRecordBL.
        /// </summary>
        [HttpPost("RXSpeed/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleRXSpeedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleRXSpeedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }



        /// <summary>
        /// The TX routes mirror the RX routes one for one. Each pair calls its own matching method
        /// on the service.
        /// </summary>
        [HttpPost("TXSpeed/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXSpeedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredTXSpeedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("TXSpeed/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleTXSpeedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleTXSpeedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }


        /// <summary>
        /// Route matching ignores case, so a POST to rxprocessed/filtered also reaches this action.
        /// </summary>
        [HttpPost("RXProcessed/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXProcessedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredRXProcessedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("RXProcessed/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleRXProcessedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleRXProcessedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }



        [HttpPost("TXProcessed/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXProcessedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredTXProcessedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("TXProcessed/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleTXProcessedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleTXProcessedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }


        /// <summary>
        /// Exceptions thrown by the service are not caught here and pass on to the ASP.NET Core
        /// pipeline.
        /// </summary>
        [HttpPost("RXDropped/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXDroppedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredRXDroppedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("RXDropped/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleRXDroppedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleRXDroppedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }



        [HttpPost("TXDropped/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXDroppedRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredTXDroppedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("TXDropped/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleTXDroppedRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleTXDroppedRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }


        /// <summary>
        /// A multiple variant returns the service's collection serialized as a JSON array; an empty
        /// collection is sent as [].
        /// </summary>
        [HttpPost("RXError/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXErrorRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredRXErrorRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        [HttpPost("RXError/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleRXErrorRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleRXErrorRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }


        /// <summary>
        /// A null result from the service is sent as 204 No Content by the default output
        /// formatters, not as an empty body with 200.
        /// </summary>
        [HttpPost("TXError/filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXErrorRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredTXErrorRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }

        /// <summary>
        /// This is the last of eight prefixes. With the base pair, the controller has nine route
        /// pairs, or eighteen POST endpoints.
        /// </summary>
        [HttpPost("TXError/filtered/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleTXErrorRecordSerieDTOAsync(FilteredMultipleProductItemRecordRequestDTO bandwidthRecordRequestDTO)
        {
            return await this._bandwidthRecordBL.GetFilteredMultipleTXErrorRecordSerieDTOAsync(bandwidthRecordRequestDTO);
        }
    }
}
