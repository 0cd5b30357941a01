using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

/// <summary>
/// Network interface queries and status mapping. Chart colour changes are sent through the collect
/// service rather than written locally.
/// </summary>
public class NetworkInterfaceBL : BaseWmServerBL
{
    #region Fields
    private readonly IOperationalRepository _repository;
    private readonly ICollectServiceInterface _collectServiceInterface;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public NetworkInterfaceBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<NetworkInterfaceBL> logger,
        IStringLocalizer<NetworkInterfaceBL> localize,
        IOperationalRepository repository,
        ICollectServiceInterface collectServiceInterface)
        : base(applicationContext, mapper, logger, localize)
    {
        _repository = repository;
        _collectServiceInterface = collectServiceInterface;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Gets the Network interfaces
    /// </summary>
    public IEnumerable<NetworkInterfaceDTO> GetAllNetworkInterfaceDTOs()
    {
        // The projection is lazy, so each interface is mapped only when the result is enumerated.
        return _repository.GetAll<NetworkInterface>().Select(network =>
        {
            return _mapper.Map<NetworkInterfaceDTO>(network);
        });
    }

    /// <summary>
    /// Gets the Network interface having the specified id, or null if Not Found
    /// </summary>
    public NetworkInterfaceDTO? GetNetworkInterfaceDTO(int id)
    {
        NetworkInterface? network = _repository.GetById<NetworkInterface>(id);
        // An unknown id gives a null entity, which AutoMapper maps to null by default.
        return _mapper.Map<NetworkInterfaceDTO>(network);
    }

    /// <summary>
    /// Get all network interfaces for a product
    /// </summary>
    /// <returns>Collection of network interface for a product formatted in DTO</returns>
    public IEnumerable<NetworkInterfaceDTO> GetFilteredNetworkInterfaceDTOs(FilteredProductItemRequestDTO networkInterfaceRequestDTO)
    {
        // Only the product id from the request is used as a filter.
        return _repository.Where<NetworkInterface>(networkInterface => networkInterface.ProductId == networkInterfaceRequestDTO.ProductId)
        .Select(networkInterface =>
        {
            return _mapper.Map<NetworkInterfaceDTO>(networkInterface);
        });
    }

    /// <summary>
    /// Update the chart color
    /// </summary>
    public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(int networkInterfaceId, string chartColor)
    {
        UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();

        try
        {
            updateOperationResponseDTO.ItemId = networkInterfaceId.ToString();
            // IsUpdated starts as false, so an unknown interface id returns not-updated with no
            // error message.
            updateOperationResponseDTO.IsUpdated = false;

            // Get the network interface having the given id
            NetworkInterface? networkInterface = _repository.GetById<NetworkInterface>(networkInterfaceId);

            if (networkInterface is not null)
            {
                // The collect service identifies the interface by FormattedId, not by the numeric
                // id.
                UpdateOperationInterServiceResponse updateOperationInterServiceResponse = await _collectServiceInterface.UpdateNetworkInterfaceChartColorAsync(_applicationContext, new UpdateProductItemChartColorInterServiceRequest() { FormattedId = networkInterface.FormattedId, ChartColor = chartColor });
                updateOperationResponseDTO.IsUpdated = updateOperationInterServiceResponse.IsUpdated;

            }
        }
        catch(Exception ex)
        {
            updateOperationResponseDTO.IsUpdated = false;
            updateOperationResponseDTO.ErrorMessage = ex.Message;
        }
        return updateOperationResponseDTO;
    }

    /// <summary>
    /// Gets the Network interfaces status
    /// </summary>
    public IEnumerable<NetworkInterfaceStatusDTO> GetAllNetworkInterfaceStatusDTOs()
    {
        // Interfaces without a current status map to null and are dropped here, so the result can
        // be shorter than the number of interfaces.
        return _repository.GetAll<NetworkInterface>().Select(GetMappedNetworkInterfaceStatusDTO)
            // Keep only the existing statuses
            .Where(nis => nis is not null).Select(nis => nis!);
    }

    /// <summary>
    /// Gets the Network interfaces having the specified id, or null if Not Found
    /// </summary>
    public NetworkInterfaceStatusDTO? GetNetworkInterfaceStatusDTO(int id)
    {
        NetworkInterface? network = _repository.GetById<NetworkInterface>(id);
        // An unknown id and an interface with no current status both return null.
        return network is null ? null : GetMappedNetworkInterfaceStatusDTO(network);
    }

    /// <summary>
    /// Gets the Network interfaces status filtered by the given expression
    /// </summary>
    public IEnumerable<NetworkInterfaceStatusDTO> GetFilteredNetworkInterfaceStatusDTOs(System.Linq.Expressions.Expression<Func<NetworkInterface, bool>> filterExpression)
    {
        return _repository.Where<NetworkInterface>(filterExpression).Select(GetMappedNetworkInterfaceStatusDTO)
            // Keep only the existing statuses
            .Where(nis => nis is not null).Select(nis => nis!);
    }

    /// <summary>
    /// Gets the mapped NetworkInterface to NetworkInterfaceStatusDTO
    /// </summary>
    public NetworkInterfaceStatusDTO? GetMappedNetworkInterfaceStatusDTO(NetworkInterface networkInterface)
    {
        // Only CurrentStatus is mapped. When it is null the result is null.
        NetworkInterfaceStatusDTO? result = _mapper.Map<NetworkInterfaceStatusDTO>(networkInterface.CurrentStatus);
        if (result is not null)
        {
            // The status record does not carry the interface id, so it is copied from the owning
            // interface.
            result.NetworkInterfaceId = networkInterface.Id;
        }
        return result;
    }
    #endregion
}
