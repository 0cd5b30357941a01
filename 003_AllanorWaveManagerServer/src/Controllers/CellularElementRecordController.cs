/*
 * Serves cellular element record queries over HTTP, with one POST action per metric in a single
 * and a multiple form. Each action passes its request body unchanged to the injected
 * CellularElementRecordBL and returns what that call produces. Every action requires the
 * "IsViewer" authorization policy, so a request that fails it never reaches the business layer.
 * The controller keeps no state besides that dependency; filtering, shaping and empty-result
 * handling are decided there.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

/// <summary>
/// The [controller] token becomes the class name without its Controller suffix, so the base route
/// is api/CellularElementRecord; for example, the Rssi single action answers POST
/// api/CellularElementRecord/Rssi/filtered. [ApiController] binds the complex parameters from the
/// JSON body and answers 400 on failed model validation before the action runs.
/// </summary>
[Route("api/[controller]")]
[ApiController]
public class CellularElementRecordController : ControllerBase
{
    #region Private members

    /// <summary>
    /// This is the controller's only dependency, and every action delegates to it, so to change a
    /// route's behaviour, change the matching method here.
    /// </summary>
    private readonly CellularElementRecordBL _cellularRecordBL;

    #endregion

    #region Constructor

    /// <summary>
    /// Resolved through dependency injection, so CellularElementRecordBL must be registered in the
    /// service container or activating this controller fails per request.
    /// </summary>
    public CellularElementRecordController(CellularElementRecordBL cellularRecordBL)
    {
        _cellularRecordBL = cellularRecordBL;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Unlike the metric routes below, this general route returns CellularElementRecordSerieDTO
    /// rather than ProductItemRecordSerieDTO, so its clients deserialize a different shape.
    /// </summary>
    [HttpPost("filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<CellularElementRecordSerieDTO> GetFilteredCellularElementRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        // The awaited result is returned as is; a null would reach the client as 204 No Content
        // under default ASP.NET Core output formatting.
        var result = await _cellularRecordBL.GetFilteredCellularElementRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    /// <summary>
    /// The multiple variant takes one request body covering several items and returns a sequence of
    /// series built from it.
    /// </summary>
    [HttpPost("filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<CellularElementRecordSerieDTO>> GetFilteredMultipleCellularElementRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleCellularElementRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    /// <summary>
    /// From here on, each metric has the same pair of routes, Metric/filtered and
    /// Metric/filtered/multiple, which differ only in the business method they call. A new metric
    /// needs both actions and both business methods.
    /// </summary>
    [HttpPost("Rssi/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredRssiRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredRssiRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Rssi/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleRssiRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleRssiRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Rsrp/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredRsrpRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredRsrpRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Rsrp/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleRsrpRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleRsrpRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Rsrq/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredRsrqRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredRsrqRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Rsrq/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleRsrqRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleRsrqRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Sinr/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredSinrRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredSinrRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Sinr/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleSinrRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleSinrRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    /// <summary>
    /// Uses the same request DTOs and response type as the other metric routes; only the business
    /// method differs.
    /// </summary>
    [HttpPost("DataVolume/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredDataVolumeRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredDataVolumeRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("DataVolume/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleDataVolumeRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleDataVolumeRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    [HttpPost("Sim/filtered")]
    [Authorize(Policy = "IsViewer")]
    public async Task<ProductItemRecordSerieDTO>
        GetFilteredSimRecordSerieDTOAsync(
        FilteredProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredSimRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    /// <summary>
    /// This is the last pair. Every action here carries the IsViewer policy, so an added action
    /// without that attribute would skip this check.
    /// </summary>
    [HttpPost("Sim/filtered/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<ProductItemRecordSerieDTO>>
        GetFilteredMultipleSimRecordSerieDTOAsync(
        FilteredMultipleProductItemRecordRequestDTO cellularRecordRequestDTO)
    {
        var result = await _cellularRecordBL.GetFilteredMultipleSimRecordSerieDTOAsync(cellularRecordRequestDTO);
        return result;
    }

    #endregion
}
