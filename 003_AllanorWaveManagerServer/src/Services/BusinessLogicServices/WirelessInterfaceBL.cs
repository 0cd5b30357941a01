/*
 * Reads wireless interfaces and their associated clients, mesh links, current status and bandwidth
 * status from the operational repository, and maps each entity to a DTO with AutoMapper. Lookups
 * by id return null or an empty list when the interface is missing, rather than throwing. Chart
 * colour changes are not written here: the entity is looked up locally, and the change goes to the
 * collect service, keyed by the entity's FormattedId. The enumerable results map lazily, so each
 * entity is mapped only when the caller enumerates.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices {

  public class WirelessInterfaceBL : BaseWmServerBL {

    /// <summary>
    /// Source of every read in this class, including the generic Where and NestedWhere helpers at
    /// the end.
    /// </summary>
    private readonly IOperationalRepository _repository;
    /// <summary>
    /// Used only by UpdateChartColorAsync, which sends the colour change to the collect service.
    /// </summary>
    private readonly ICollectServiceInterface _collectServiceInterface;

    /// <summary>
    /// The mapper, logger, localizer and application context go to the base class;
    /// UpdateChartColorAsync later reads _applicationContext from it.
    /// </summary>
    public WirelessInterfaceBL(ApplicationContext applicationContext,
                                IMapper mapper,
                                ILogger<WirelessInterfaceBL> logger,
                                IStringLocalizer<WirelessInterfaceBL> localize,
                                IOperationalRepository repository,
                                ICollectServiceInterface collectServiceInterface)
                                : base(applicationContext, mapper, logger, localize)
    {
      _repository = repository;
      _collectServiceInterface = collectServiceInterface;
    }

    #region Wireless Interfaces

    public IEnumerable<WirelessInterfaceDTO> GetAllWirelessInterfaceDTOs()
    {
      // The block lambda maps one entity at a time, and only when the result is enumerated, so
      // mapping errors appear at the caller's loop.
      return _repository.GetAll<WirelessInterface>()
                        .Select(wirelessInterface =>
                        {
                          return _mapper.Map<WirelessInterfaceDTO>(wirelessInterface);
                        });
    }

    public WirelessInterfaceDTO GetWirelessInterfaceDTO(int id)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(id);
      return _mapper.Map<WirelessInterfaceDTO>(existingWirelessInterface);
    }

    /// <summary>
    /// Only interfaces whose ProductId equals the request's ProductId are returned. WirelessElement
    /// is eagerly included so the mapper can fill it.
    /// </summary>
    public IEnumerable<WirelessInterfaceDTO> GetFullFilteredWirelessInterfaceDTOs(FilteredProductItemRequestDTO wirelessInterfaceRequestDTO)
    {
      return _repository.IncludeWhere<WirelessInterface>(
                                              wi => wi.ProductId == wirelessInterfaceRequestDTO.ProductId,
                                              q => q.Include(wi => wi.WirelessElement))
                                          .Select(wi =>
                                          {
                                            return _mapper.Map<WirelessInterfaceDTO>(wi);
                                          });
    }
    
    public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(int wirelessInterfaceId, string chartColor)
    {
      UpdateOperationResponseDTO responseDTO = new UpdateOperationResponseDTO();
      try
      {
        // ItemId and IsUpdated=false are set before any lookup. A missing interface then returns a
        // response that is not updated and has no ErrorMessage, which tells it apart from a
        // failure.
        responseDTO.ItemId = wirelessInterfaceId.ToString();
        responseDTO.IsUpdated = false;
        var wirelessInterface = _repository.GetById<WirelessInterface>(wirelessInterfaceId);
        if (wirelessInterface != null)
        {
          // The local integer id only finds the entity. The collect service is addressed by
          // FormattedId, and its IsUpdated flag is passed back as is.
          UpdateOperationInterServiceResponse response = await _collectServiceInterface.UpdateWirelessInterfaceChartColorAsync( _applicationContext ,
            new UpdateProductItemChartColorInterServiceRequest
            {
              FormattedId = wirelessInterface.FormattedId,
              ChartColor = chartColor
            });                                    
          responseDTO.IsUpdated = response.IsUpdated;          
        }
      }
      catch (Exception ex)
      {
        // Any exception, from the lookup or the remote call, becomes an ErrorMessage instead of
        // being thrown, so callers must check the response.
        responseDTO.IsUpdated = false;
        responseDTO.ErrorMessage = ex.Message;
        
      }
      return responseDTO;
    }

    #endregion Wireless Interfaces


    #region Associated clients

    public IEnumerable<AssociatedClientDTO> GetAllAssociatedClientDTOs()
    {
      return _repository.GetAll<AssociatedClient>()
                        .Select(wirelessInterface =>
                        {
                          return _mapper.Map<AssociatedClientDTO>(wirelessInterface);
                        });
    }

    /// <summary>
    /// Clients are matched through their current status's WirelessInterfaceId, not through a direct
    /// link. An unknown interface id gives an empty list without querying clients.
    /// </summary>
    public IEnumerable<AssociatedClientDTO> GetAssociatedClientDTOs(int wirelessInterfaceId)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(wirelessInterfaceId);
      if (existingWirelessInterface != null)
      {
        return GetNestedFilteredWirelessItems<AssociatedClient>(
                client => client.CurrentStatus.WirelessInterfaceId == wirelessInterfaceId
              )?.Select(ac =>
                  {
                    return _mapper.Map<AssociatedClientDTO>(ac);
                  })
              ?? new List<AssociatedClientDTO>();
      }
      return new List<AssociatedClientDTO>();
    }

    #endregion Associated clients


    #region Associated clients status

    public IEnumerable<AssociatedClientStatusDTO> GetAllAssociatedClientStatusDTOs()
    {
      // Each client is mapped by its CurrentStatus, not the client itself. No filter is applied,
      // so a client whose status maps to null produces a null entry.
      return _repository.GetAll<AssociatedClient>()
                        .Select(ac => _mapper.Map<AssociatedClientStatusDTO>(ac.CurrentStatus));
    }

    public IEnumerable<AssociatedClientStatusDTO> GetAssociatedClientStatusDTOs(int wirelessInterfaceId)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(wirelessInterfaceId);
      if (existingWirelessInterface != null)
      {
        return GetNestedFilteredWirelessItems<AssociatedClient>(
                 ac => ac.CurrentStatus.WirelessInterfaceId == wirelessInterfaceId
                )?.Select(ac =>
                {
                  // The same client match as GetAssociatedClientDTOs, but only each client's
                  // CurrentStatus is mapped.
                  return _mapper.Map<AssociatedClientStatusDTO>(ac.CurrentStatus);
                }) ?? new List<AssociatedClientStatusDTO>();
      }
      return new List<AssociatedClientStatusDTO>();
    }

    #endregion Associated clients status


    #region Mesh links status

    public IEnumerable<MeshLinkStatusDTO> GetMeshLinkDTOs(int wirelessInterfaceId)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(wirelessInterfaceId);
      if (existingWirelessInterface != null)
      {
        // A null CurrentMeshLinkStatuses collection counts as empty, so a known interface with no
        // mesh data returns an empty sequence.
        var meshLinks = existingWirelessInterface.CurrentMeshLinkStatuses ?? new List<MeshLinkStatus>();
        return meshLinks.Select(currentMeshLink =>
        {
          return _mapper.Map<MeshLinkStatusDTO>(currentMeshLink);
        });
      }
      return new List<MeshLinkStatusDTO>();
    }

    #endregion Mesh links status


    #region Status

    public IEnumerable<WirelessInterfaceStatusDTO?> GetAllWirelessInterfaceStatusDTOs()
    {
      // Any interface whose status mapping returns null is dropped by the following Where, so the
      // result may be shorter than the interface count.
      return _repository.GetAll<WirelessInterface>()
                        .Select(wirelessInterface => GetMappedWirelessInterfaceStatusDTO(wirelessInterface))
                        .Where(wis => wis != null)
                        .Select(wis => wis);
    }

    public WirelessInterfaceStatusDTO? GetWirelessInterfaceStatusDTO(int id)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(id);
      return GetMappedWirelessInterfaceStatusDTO(existingWirelessInterface);
    }

    /// <summary>
    /// The caller's expression goes straight to the repository, so it must be one the repository
    /// can evaluate over WirelessInterface.
    /// </summary>
    public IEnumerable<WirelessInterfaceStatusDTO?> GetFilteredWirelessInterfaceStatusDTOs(Expression<Func<WirelessInterface, bool>> filterExpression)
    {
      return _repository.Where(filterExpression)
                        .Select(wirelessInterface => GetMappedWirelessInterfaceStatusDTO(wirelessInterface))
                        .Where(wis => wis != null)
                        .Select(wis => wis);
    }

    /// <summary>
    /// Accepts a null entity, as GetById may return one, and maps its CurrentStatus.
    /// WirelessInterfaceId is set from the parent entity only when both the mapped status and the
    /// entity exist. Example: interface 7 with a status gives a DTO whose WirelessInterfaceId is 7.
    /// </summary>
    public WirelessInterfaceStatusDTO? GetMappedWirelessInterfaceStatusDTO(WirelessInterface? wirelessInterface)
    {
      var mappedStatus = _mapper.Map<WirelessInterfaceStatusDTO>(wirelessInterface?.CurrentStatus);
      if (mappedStatus != null && wirelessInterface != null)
        mappedStatus.WirelessInterfaceId = wirelessInterface.Id;
      return mappedStatus;
    }

    #endregion Status


    #region Bandwidth items status

    public IEnumerable<BandwidthItemStatusDTO?> GetAllBandwidthItemStatusDTOs()
    {
      // Unlike the status list, null results are not filtered out, so an interface without a
      // CurrentBandwidthStatus may produce a null entry.
      return _repository.GetAll<WirelessInterface>()
                        .Select(wirelessInterface => GetMappedBandwidthItemStatusDTO(wirelessInterface))
                        .Select(wibs => wibs);
    }

    public BandwidthItemStatusDTO? GetBandwidthItemStatusDTO(int id)
    {
      var existingWirelessInterface = _repository.GetById<WirelessInterface>(id);
      return GetMappedBandwidthItemStatusDTO(existingWirelessInterface);
    }


    public IEnumerable<BandwidthItemStatusDTO?> GetFilteredBandwidthItemStatusDTOs(Expression<Func<WirelessInterface, bool>> filterExpression)
    {
      return _repository.Where(filterExpression)
                        .Select(wirelessInterface => GetMappedBandwidthItemStatusDTO(wirelessInterface))
                        .Select(wibs => wibs);
    }

    /// <summary>
    /// Same pattern as GetMappedWirelessInterfaceStatusDTO, but it maps CurrentBandwidthStatus and
    /// sets ItemId instead of WirelessInterfaceId.
    /// </summary>
    public BandwidthItemStatusDTO? GetMappedBandwidthItemStatusDTO(WirelessInterface? wirelessInterface)
    {
      var mappedStatus = _mapper.Map<BandwidthItemStatusDTO>(wirelessInterface?.CurrentBandwidthStatus);
      if (mappedStatus != null && wirelessInterface != null)
        mappedStatus.ItemId = wirelessInterface.Id;
      return mappedStatus;
    }

    #endregion Bandwidth item status


    #region Generics methods

    /// <summary>
    /// Passes a filter of any entity type to the repository's Where.
    /// </summary>
    internal IEnumerable<T> GetFilteredWirelessItems<T>(Expression<Func<T, bool>> filterExpression) where T : class
    {
      return _repository.Where(filterExpression);
    }

    /// <summary>
    /// The nested variant is the one used for the client queries above, whose filters reach through
    /// CurrentStatus.
    /// </summary>
    internal IEnumerable<T> GetNestedFilteredWirelessItems<T>(Expression<Func<T, bool>> filterExpression) where T : class
    {
      return _repository.NestedWhere(filterExpression);
    }

    #endregion Generics methods

  }

}
