/*
 * Exposes read endpoints for network elements and their wireless, cellular and GNSS variants, plus
 * bandwidth and cellular status records, and one chart color update. Every element variant goes
 * through the same three generic ElementBL calls, parameterised by a data model type and the DTO
 * type it maps to: get all, get by id, and filter by a predicate on ProductId. Filtered queries
 * use POST, so the product id arrives in a FilteredProductItemRequestDTO body. Reads require the
 * IsViewer policy; only the chart color change requires IsEditor.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class ElementController(ElementBL elementBL) : ControllerBase
{
    private readonly ElementBL _elementBL = elementBL;

    #region Element

    [HttpGet]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<ElementDTO> GetAllElements()
    {
        // The first type argument selects the stored model to read and the second the DTO it is
        // mapped to; the variant sections below reuse this same call with their own pair.
        return _elementBL.GetAllElementDTOs<Data.Models.Element, ElementDTO>();
    }

    [HttpGet("{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetElement(int id)
    {
        // A null result means no element has this id; it is turned into a 404 rather than an empty
        // 200.
        ElementDTO? elementDTO = _elementBL.GetElementDTO<Data.Models.Element, ElementDTO>(id);

        if (elementDTO == null)
        {
            return NotFound();
        }

        return Ok(elementDTO);
    }

    [HttpPost("filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<ElementDTO> GetFilteredElements(FilteredProductItemRequestDTO elementRequestDTO)
    {
        // The lambda captures the request object, so each element's ProductId is compared with the
        // value sent in the body, and elements of any other product are left out.
        return _elementBL.GetFilteredElementDTOs<Data.Models.Element, ElementDTO>(element => element.ProductId == elementRequestDTO.ProductId);
    }

    [HttpPut("chartColor")]
    [Authorize(Policy = "IsEditor")]
    public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(ChartColorUpdateRequestDTO chartColorRequestDTO)
    {
        // The request is split into its id and color before the call, and the awaited result is
        // returned unchanged, so success or failure is reported only through the response DTO.
        UpdateOperationResponseDTO responseDTO = await _elementBL.UpdateChartColorAsync(chartColorRequestDTO.Id, chartColorRequestDTO.ChartColor);

        return responseDTO;
    }

    #endregion Element

    #region WirelessElements

    [HttpGet("wireless")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<WirelessElementDTO> GetWirelessElements()
    {
        return _elementBL.GetAllElementDTOs<Data.Models.WirelessElement, WirelessElementDTO>();
    }

    [HttpGet("wireless/{id}")]
    [Authorize(Policy = "IsViewer")]
    public WirelessElementDTO? GetWirelessElement(int id)
    {
        // Unlike GetElement, a missing id is not mapped to NotFound; the nullable DTO is returned
        // as it is, and the cellular and GNSS getters below behave the same way.
        return _elementBL.GetElementDTO<Data.Models.WirelessElement, WirelessElementDTO>(id);
    }

    [HttpPost("wireless/filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<WirelessElementDTO> GetFilteredWirelessElements(FilteredProductItemRequestDTO wirelessElementRequestDTO)
    {
        // Applies the same ProductId filter as GetFilteredElements, but to wireless element
        // models.
        return _elementBL.GetFilteredElementDTOs<Data.Models.WirelessElement, WirelessElementDTO>(wirelessElement => wirelessElement.ProductId == wirelessElementRequestDTO.ProductId);
    }

    #endregion WirelessElements

    #region CellularElements

    [HttpGet("cellular")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<CellularElementDTO> GetCellularElements()
    {
        return _elementBL.GetAllElementDTOs<Data.Models.CellularElement, CellularElementDTO>();
    }

    [HttpGet("cellular/{id}")]
    [Authorize(Policy = "IsViewer")]
    public CellularElementDTO? GetCellularElement(int id)
    {
        return _elementBL.GetElementDTO<Data.Models.CellularElement, CellularElementDTO>(id);
    }

    [HttpPost("cellular/filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<CellularElementDTO> GetFilteredCellularElements(FilteredProductItemRequestDTO cellularElementRequestDTO)
    {
        return _elementBL.GetFilteredElementDTOs<Data.Models.CellularElement, CellularElementDTO>(cellularElement => cellularElement.ProductId == cellularElementRequestDTO.ProductId);
    }
    #endregion CellularElements


    #region GnssElements

    [HttpGet("gnss")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<GnssElementDTO> GetGnssElements()
    {
        return _elementBL.GetAllElementDTOs<Data.Models.GnssElement, GnssElementDTO>();
    }

    [HttpGet("gnss/{id}")]
    [Authorize(Policy = "IsViewer")]
    public GnssElementDTO? GetGnssElement(int id)
    {
        return _elementBL.GetElementDTO<Data.Models.GnssElement, GnssElementDTO>(id);
    }

    [HttpPost("gnss/filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<GnssElementDTO> GetFilteredGnssElements(FilteredProductItemRequestDTO filteredGnssRequestDTO)
    {
        return _elementBL.GetFilteredElementDTOs<Data.Models.GnssElement, GnssElementDTO>(gnssElement => gnssElement.ProductId == filteredGnssRequestDTO.ProductId);
    }
    #endregion GnssElements

    #region BandwidthStatus

    [HttpGet("BandwidthStatus")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<BandwidthItemStatusDTO> GetBandwidthItemStatuses()
    {
        // Status records are read through dedicated ElementBL methods rather than the generic
        // model and DTO pair used for elements.
        return _elementBL.GetAllBandwidthItemStatusDTOs();
    }

    [HttpGet("BandwidthStatus/{id}")]
    [Authorize(Policy = "IsViewer")]
    public BandwidthItemStatusDTO? GetBandwidthItemStatus(int id)
    {
        // A missing id yields a null result here rather than NotFound.
        return _elementBL.GetBandwidthItemStatusDTO(id);
    }

    [HttpPost("BandwidthStatus/filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<BandwidthItemStatusDTO> GetFilteredBandwidthItemStatuses(FilteredProductItemRequestDTO request)
    {
        // Keeps only the bandwidth status records whose ProductId equals the one in the request
        // body.
        return _elementBL.GetFilteredBandwidthItemStatusDTOs(e => e.ProductId == request.ProductId);
    }

    #endregion BandwidthStatus

    #region CellularStatus


    [HttpGet("CellularStatus")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<CellularElementStatusDTO> GetCellularElementStatuses()
    {
        return _elementBL.GetAllCellularElementStatusDTOs();
    }

    [HttpGet("CellularStatus/{id}")]
    [Authorize(Policy = "IsViewer")]
    public CellularElementStatusDTO? GetCellularElementStatus(int id)
    {
        return _elementBL.GetCellularElementStatusDTO(id);
    }

    [HttpPost("CellularStatus/filtered")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<CellularElementStatusDTO> GetFilteredCellularElementStatuses(FilteredProductItemRequestDTO request)
    {
        // Filters cellular status records by ProductId; the lambda closes over the request just as
        // the element filters do.
        return _elementBL.GetFilteredCellularElementStatusDTOs(ce => ce.ProductId == request.ProductId);
    }

    #endregion CellularStatus
}
