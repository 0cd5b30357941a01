/*
 * Keeps each user's saved map views in the operational repository, capping each user at five.
 * Views are listed as DTOs, created only after checks on the user name and the current count, and
 * deleted by id. Create and delete report failures in their response DTOs rather than throwing.
 */
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.MapView;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

public class MapViewRecordBL : BaseWmServerBL
{
    #region Fields
    private readonly IOperationalRepository _repository;
    /// <summary>
    /// Compared with strict less-than, so a user holding 4 views may add a fifth, while one holding
    /// 5 is refused.
    /// </summary>
    private const int MAX_ALLOWED_View_NUMBER = 5;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public MapViewRecordBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<MapViewRecordBL> logger,
        IStringLocalizer<MapViewRecordBL> localize,
        IOperationalRepository repository)
        : base(applicationContext, mapper, logger, localize)
    {
        _repository = repository;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Indicate if the view number has reached the maximum allowed
    /// </summary>
    public bool IsMaxLine { get; private set; }
    #endregion

    #region Public methods
    /// <summary>
    /// Gets the map views of the user
    /// </summary>
    public IEnumerable<MapViewDTO> GetAllUserMapViewDTOs(string userName)
    {
        // Matching uses string Equals, so it is exact and case-sensitive; ToList maps every view
        // before returning.
        return _repository.Where<MapView>(mv => mv.UserName.Equals(userName)).Select(mv =>
        {
            return _mapper.Map<MapViewDTO>(mv);
        })
        .ToList();
    }

    /// <summary>
    /// Create a new map view and persist it in database
    /// </summary>
    /// <param name="mapViewDTO">New map view DTO to create</param>
    public CreateOperationResponseDTO CreateMapView(MapViewDTO mapViewDTO, string userName)
    {
        // The count query runs inside the try, so a repository failure becomes an error response.
        try
        {
            // Check that we did not reach the map view limit
            int currentLineNumber = _repository.Where<MapView>(mv => mv.UserName.Equals(userName)).Count();

            if (string.IsNullOrEmpty(userName))
            {
                return new CreateOperationResponseDTO() { IsCreated = false, ErrorMessage = _localize["Cannot add map view for unknown user"] };
            }

            // If not create the entry
            if (currentLineNumber < MAX_ALLOWED_View_NUMBER)
            {
                // The user name from the DTO is overwritten, so the view always belongs to the
                // userName argument.
                MapView mapView = _mapper.Map<MapView>(mapViewDTO);
                mapView.UserName = userName;
                MapView newMapView = _repository.Insert(mapView);
                // The id reported is read from the entity that Insert returns.
                return new CreateOperationResponseDTO() { ItemId = newMapView.Id.ToString(), IsCreated = true };
            }
            else
            {
                // The localizer key is the interpolated text, here "Cannot add more than 5 map
                // views".
                return new CreateOperationResponseDTO() { IsCreated = false, ErrorMessage = _localize[$"Cannot add more than {MAX_ALLOWED_View_NUMBER} map views"] };
            }
        }
        catch (Exception ex)
        {
            // Unlike DeleteMapView, this path does not log the exception.
            return new CreateOperationResponseDTO() { IsCreated = false, ErrorMessage = ex.Message };
        }
    }

    /// <summary>
    /// Delete the Map view from db
    /// </summary>
    public DeleteOperationResponseDTO DeleteMapView(int id)
    {
        DeleteOperationResponseDTO deleteOperationResponseDTO = new DeleteOperationResponseDTO();

        try
        {
            // ItemId is set before deleting, so a failed response still carries it.
            deleteOperationResponseDTO.ItemId = id.ToString();
            // IsDeleted only shows that DeleteWhere returned without throwing, also when no row
            // has this id.
            _repository.DeleteWhere<MapView>(mv => mv.Id == id);
            deleteOperationResponseDTO.IsDeleted = true;
        }
        catch (Exception ex)
        {
            _logger.LogError("Cannot delete the map view, error: "+ ex.Message);
            deleteOperationResponseDTO.IsDeleted = false;
            deleteOperationResponseDTO.ErrorMessage = ex.Message;
        }
        return deleteOperationResponseDTO;
    }
    #endregion
}
