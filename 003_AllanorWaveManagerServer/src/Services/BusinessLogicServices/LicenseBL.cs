using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.LicenseServiceInterfaces;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

/// <summary>
/// Business logic for product licenses. License work is delegated to the license service, and
/// stored licenses and statuses are read from the operational repository.
/// </summary>
public class LicenseBL : BaseWmServerBL
{
    #region Fields
    private readonly IOperationalRepository _repository;
    private readonly ILicenseServiceInterface _licenseServiceInterface;
    private readonly IDeploymentManager _deploymentManager;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public LicenseBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<LicenseBL> logger,
        IStringLocalizer<LicenseBL> localize,
        IOperationalRepository repository,
        ILicenseServiceInterface licenseServiceInterface,
        IDeploymentManager deploymentManager)
        : base(applicationContext, mapper, logger, localize)
    {
        _repository = repository;
        _licenseServiceInterface = licenseServiceInterface;
        _deploymentManager = deploymentManager;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Get unique machine identifier
    /// </summary>
    public async Task<CreateOperationResponseDTO> GetUniqueMachineIdAsync()
    {
        CreateOperationResponseDTO createResponse = new CreateOperationResponseDTO();

        try
        {
            // The license service supplies the machine id. A failure it reports comes back in
            // ErrorMessage rather than as an exception.
            UniqueMachineIdInterServiceResponse uniqueMachineIdInterServiceResponse = await _licenseServiceInterface.GetUniqueMachineIdAsync(_applicationContext);

            createResponse.ItemId = uniqueMachineIdInterServiceResponse.MachineId;
            // IsCreated mirrors the service's IsUpdated flag, so a false value with an ItemId
            // still set means the id was read but not confirmed.
            createResponse.IsCreated = uniqueMachineIdInterServiceResponse.IsUpdated;
            createResponse.ErrorMessage = uniqueMachineIdInterServiceResponse.ErrorMessage;

        }
        catch (Exception ex)
        {
           // Only the message is logged and returned, not the stack trace. Callers always get a
           // response object and never an exception.
           _logger.LogError("ProductBL : Cannot get Unique Machine Id, error: "+ ex.Message);
            createResponse.IsCreated = false;
            createResponse.ErrorMessage = ex.Message;
        }
        return createResponse;
    }

    /// <summary>
    /// Gets the activated license
    /// </summary>
    public IEnumerable<ActivatedLicenseDTO> GetAllActivatedLicenseDTOs()
    {
        // Note : the ApplicationContext hold by the WebService should not evolve as it belong to the client side. We use the repository ApplicationContext.
        return _repository.GetAll<ActivatedLicense>().Select(license =>
        {
            // The projection is lazy, so each license is mapped only when the caller enumerates
            // the result, and enumerating twice maps twice.
            return _mapper.Map<ActivatedLicenseDTO>(license);
        });
    }

    /// <summary>
    /// Gets the activated license
    /// </summary>
    public ActivatedLicenseDTO? GetActivatedLicenseDTO(string id)
    {
        // Note : the ApplicationContext hold by the WebService should not evolve as it belong to the client side. We use the repository ApplicationContext.
        ActivatedLicense? activatedLicense = _repository.GetById<ActivatedLicense>(id);
        // An unknown id gives a null entity. AutoMapper returns null for a null source by default,
        // which matches the nullable return type.
        return _mapper.Map<ActivatedLicenseDTO>(activatedLicense);
    }

    /// <summary>
    /// Gets the activated licenses of the requested ids
    /// </summary>
    public IEnumerable<ActivatedLicenseDTO> GetMultipleActivatedLicenseDTOs(MultipleItemRequestDTO multipleLicenseRequestDTO)
    {
        string[] licenseIds = multipleLicenseRequestDTO.ItemIds ?? [];
        return _repository.Where<ActivatedLicense>(license => licenseIds.Contains(license.Id)).Select(license => _mapper.Map<ActivatedLicenseDTO>(license));
    }

    /// <summary>
    /// Gets the current license status
    /// </summary>
    public async Task<LicenseStatusDTO> GetCurrentLicenseStatusDTOAsync()
    {

        // The status taken is the last one in whatever order the repository yields, so that order
        // decides which status counts as current.
        LicenseStatus? licenseStatus = _repository.GetAll<LicenseStatus>().LastOrDefault();
        // When no status is stored yet, the default status is mapped instead, so this method never
        // returns null.
        return _mapper.Map<LicenseStatusDTO>(licenseStatus ?? LicenseStatus.GetDefaultValue());
    }

    /// <summary>
    /// Activate the license
    /// </summary>
    public async Task<CreateOperationResponseDTO> ActivateLicenseAsync(string licenseData, string userName)
    {
        CreateOperationResponseDTO createResponse = new CreateOperationResponseDTO();

        try
        {
            // Note that the activation is done by the Collect using the symmetric encryption key provided
            UpdateOperationInterServiceResponse updateOperationInterServiceResponse = await _licenseServiceInterface.ActivateLicenseAsync(_applicationContext, new ActivateLicenseInterServiceRequest() { LicenseData = licenseData, UserName = userName });

            // The service's IsUpdated flag is reported as IsCreated, because the inter-service
            // response type is shared with updates.
            createResponse.IsCreated = updateOperationInterServiceResponse.IsUpdated;
            createResponse.ErrorMessage = updateOperationInterServiceResponse.ErrorMessage;
        }
        catch (Exception ex)
        {
            _logger.LogError("ProductBL : Cannot activate license, error: " + ex.Message);
            createResponse.IsCreated = false;
            createResponse.ErrorMessage = ex.Message;
        }
        return createResponse;
    }


    /// <summary>
    /// Update the license
    /// </summary>
    public async Task<UpdateOperationResponseDTO> UpdateLicenseAsync(string licenseData, string userName)
    {
        // Failures here follow the same rule as activation: they are reported in the response and
        // never thrown.
        UpdateOperationResponseDTO createResponse = new UpdateOperationResponseDTO();

        try
        {
            // Note that the activation is done by the Collect using the symmetric encryption key provided
            UpdateOperationInterServiceResponse updateOperationInterServiceResponse = await _licenseServiceInterface.ActivateLicenseAsync(_applicationContext, new ActivateLicenseInterServiceRequest() { LicenseData = licenseData, UserName = userName });

            createResponse.IsUpdated = updateOperationInterServiceResponse.IsUpdated;
            createResponse.ErrorMessage = updateOperationInterServiceResponse.ErrorMessage;
        }
        catch (Exception ex)
        {
            _logger.LogError("ProductBL : Cannot activate license, error: " + ex.Message);
            createResponse.IsUpdated = false;
            createResponse.ErrorMessage = ex.Message;
        }
        return createResponse;
    }
    #endregion
}
