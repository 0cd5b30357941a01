using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using AccessPolicies = Allanor.WaveManager.Shared.Policies.Policies;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// Controller responsible for handling all requests related to Update entities.
    /// Handles CRUD operations and also provides methods for the creation of each type of update.
    /// <see cref="UpdateDTO"/>
    /// <see cref="FilteredUpdateRequestDTO"/>
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UpdateController : ControllerBase
    {
        #region Variables

        /// <summary>
        /// Maximum allowed size for the file uploads in bytes (100 MB).
        /// Should be set to the same value in the Kestrel configuration for correct bahaviour.
        /// </summary>
        private const long MAX_UPLOAD_File_MB = 104857600;

        /// <summary>
        /// Instance of the Business Logic service.
        /// </summary>
        private readonly UpdateBL _updateBL;
        #endregion

        #region Constructors
        /// <summary>
        /// Used for dependency injection of required services.
        /// </summary>
        /// <param name="updateBL"> service responsible for Updates business logic. </param>
        public UpdateController(UpdateBL updateBL)
        {
            _updateBL = updateBL;
        }

        #endregion

        #region GET Http Methods

        /// <summary>
        /// Gets the detailed information of all Update Db registers.
        /// </summary>
        /// <returns>
        /// An IEnumerable of all <see cref="UpdateDTO"/> stored in the Db.
        /// </returns>
        /// <response code="200">
        /// Returns the IEnumerable of all <see cref="UpdateDTO"/> stored in the Db.
        /// </response>
        [HttpGet]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public IEnumerable<UpdateDTO> GetAllUpdateDTOs()
        {
            // There is no not-found case here; unlike GetUpdateDTO, no result of this call is
            // mapped to 404.
            return _updateBL.GetAllUpdateDTOs();
        }

        /// <summary>
        /// Gets the detailed information of an Update Db register with an specific Id.
        /// </summary>
        /// <param name="id">Id of the Update register to find.</param>
        /// <returns>
        /// The found <see cref="UpdateDTO"/> or Http.NotFound if no register was found with the specified Id.
        /// </returns>
        /// <response code="200">
        /// Returns the found <see cref="UpdateDTO"/>.
        /// </response>
        /// <response code="404">
        /// Http.NotFound if no register was found with the specified Id.
        /// </response>
        [HttpGet("{id}")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public IActionResult GetUpdateDTO(int id)
        {
            var updateDTO = _updateBL.GetUpdateDTO(id);

            // The business layer signals an unknown id with null. That becomes 404, and any other
            // value becomes 200 with the DTO.
            return updateDTO == null ? NotFound() : Ok(updateDTO);
        }

        /// <summary>
        /// Gets the detailed information of all Update Db registers with the specified Ids.
        /// </summary>
        /// <param name="multipleUpdateRequestDTO">
        /// Container for multiple Ids of the Update registers to find.
        /// </param>
        /// <returns>
        /// An IEnumerable of <see cref="UpdateDTO"/> containing all the found Update registers.
        /// </returns>
        /// <response code="200">
        /// Returns an IEnumerable of <see cref="UpdateDTO"/> containing all the found Update registers.
        /// </response>
        [HttpGet("multiple")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public IEnumerable<UpdateDTO> GetMultipleUpdateDTOs([FromQuery] MultipleItemRequestDTO multipleUpdateRequestDTO)
        {
            // With [FromQuery] the ids are bound from the query string, because a GET carries no
            // body. A long list of ids therefore lengthens the URL.
            return _updateBL.GetMultipleUpdateDTOs(multipleUpdateRequestDTO);
        }

        /// <summary>
        /// Gets the detailed information of all Update Db registers that match the defined filters.
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="FilteredUpdateRequestDTO"/>.
        /// Container for all paremeters to filter the Update registers.
        /// </param>
        /// <returns>
        /// An IEnumerable of <see cref="UpdateDTO"/> containing all the filtered Update registers.
        /// </returns>
        /// <response code="200">
        /// Returns an IEnumerable of <see cref="UpdateDTO"/> containing all the filtered registers.
        /// </response>
        [HttpPost("filtered")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public IEnumerable<UpdateDTO> GetFilteredUpdateDTOs(FilteredUpdateRequestDTO updateRequestDTO)
        {
            // Although it only reads, this action is a POST so that the filter object travels in
            // the request body. It still needs only the viewer policy, like the other reads.
            return _updateBL.GetFilteredUpdateDTOs(updateRequestDTO);
        }
        #endregion

        #region POST Http Methods

        /// <summary>
        /// Creates a reference configuration file update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedConfigurationFileUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a sharedconfiguration file update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("ReferenceConfigurationFile")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleReferenceConfigurationFileUpdates(SharedConfigurationFileUpdateRequestDTO updateRequestDTO)
        {
            // The user name comes from the Name claim of the authenticated caller and is handed to
            // the business layer together with the request. Convert.ToString on a string returns
            // it unchanged, so a token without that claim passes null, not an empty string. The
            // same pattern repeats in every create action below.
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleReferenceConfigurationFileUpdates(updateRequestDTO, userName);

            return result;
        }

        /// <summary>
        /// Creates a firmware update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedFirmwareUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a firmware update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("firmware")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleFirmwareUpdates(SharedFirmwareUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleFirmwareUpdates(updateRequestDTO, userName);

            return result;
        }

        /// <summary>
        /// Creates a wireless element configuration parameter update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/>
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedFilteredWirelessElementUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a WirelessElement configuration update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("WirelessElement")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredWirelessElementUpdates(SharedFilteredWirelessElementUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleFilteredWirelessElementUpdates(updateRequestDTO, userName);

            return result;
        }

        /// <summary>
        /// Creates a wireless interface configuration parameter update operation for all client wireless interfaces that match the request filters.
        /// <see cref="WirelessElementsCache"/>
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedFilteredWirelessInterfaceUpdateRequestDTO"/>. 
        /// DTO containing the structure and required data for a wireless interface configuration update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("WirelessInterface")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredWirelessInterfaceUpdates(SharedFilteredWirelessInterfaceUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleFilteredWirelessInterfaceUpdates(updateRequestDTO, userName);

            return result;
        }

        /// <summary>
        /// Creates a network interface configuration parameter update operation for all client network interfaces that match the request filters.
        /// <see cref="WirelessElementsCache"/>
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="MultipleFilteredNetworkInterfaceUpdateRequestDTO"/>. 
        /// DTO containing the structure and required data for a network interface configuration update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("NetworkInterface")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredNetworkInterfaceUpdates(MultipleFilteredNetworkInterfaceUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleFilteredNetworkInterfaceUpdates(updateRequestDTO, userName);

            return result;
        }
        /// <summary>
        /// Creates a web server update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/>
        /// </summary>
        /// <param name="serializedData">
        /// <see cref="SharedWebServerUpdateRequestDTO"/>. 
        /// DTO containing the structure and required to match with the deserialized content of the file.
        /// </param>
        /// <param name="file">
        /// Assosciated file required for the WebServer Update.
        /// Can be from the type .zip containing the website content or .tar containing the update files.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("WebServer")]
        [RequestSizeLimit(MAX_UPLOAD_File_MB)]
        [RequestFormLimits(MultipartBodyLengthLimit = MAX_UPLOAD_File_MB)]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleWebServerUpdatesAsync([FromForm] string serializedData, [FromForm] IFormFile? file)
        {
            // The whole body sits in a try block so that any exception, from the file copy, from
            // deserialization or from the business layer, comes back as a normal
            // CreateMultipleOperationResponseDTO with one failed entry. It does not surface as an
            // unhandled error. Request size is capped by the RequestSizeLimit and
            // RequestFormLimits attributes at MAX_UPLOAD_File_MB, which is 100 × 1024 × 1024 =
            // 104,857,600 bytes.
            try
            {
                var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

                // A multipart form body is needed to carry the file, so the update request arrives
                // as a serialized string rather than a bound model. TryDeserialize reports its
                // outcome through Success, Value and ErrorMessage, and only a successful result
                // reaches the business layer.
                var deserializationResult = serializedData.TryDeserialize<SharedWebServerUpdateRequestDTO>();

                if (deserializationResult.Success)
                {
                    // The file is optional. A missing form part and a zero-length upload both lead
                    // to a call with a null stream, so the business layer never receives an empty
                    // stream.
                    if (file == null || file.Length == 0)
                    {
                        var result = await _updateBL.CreateMultipleWebServerUpdatesAsync(deserializationResult.Value, null, userName);

                        return result;
                    }
                    else
                    {
                        // The upload is buffered in full in memory, so a single request can hold
                        // up to 104,857,600 bytes for as long as the business call runs.
                        using (var stream = new MemoryStream())
                        {
                            //Copy contents of file into memory stream
                            await file.CopyToAsync(stream);

                            // CopyToAsync leaves the stream's Position at its end. Any read that
                            // relies on Position has to seek back to zero first, while ToArray is
                            // not affected. The using block disposes the stream as soon as this
                            // awaited call returns, so nothing may keep a reference to it
                            // afterwards.
                            var result = await _updateBL.CreateMultipleWebServerUpdatesAsync(deserializationResult.Value, stream, userName);

                            return result;
                        }
                    }
                }
                else
                {
                    // A body that fails to deserialize produces a single entry with IsCreated
                    // false and the deserializer's message. It is returned like any other result,
                    // so clients must check IsCreated rather than the HTTP status.
                    return new CreateMultipleOperationResponseDTO()
                    {
                        CreateOperationResponses =
                        [
                            new CreateOperationResponseDTO
                            {
                                IsCreated = false,
                                ErrorMessage = deserializationResult.ErrorMessage,
                            }
                        ]
                    };
                }
            }
            catch (Exception ex)
            {
                // This catch-all reply has the same shape as the deserialization failure above.
                // The exception's Message text goes to the client as ErrorMessage.
                return new CreateMultipleOperationResponseDTO()
                {
                    CreateOperationResponses =
                    [
                        new CreateOperationResponseDTO
                        {
                            IsCreated = false,
                            ErrorMessage = ex.Message,
                        }
                    ]
                };
            }
        }
        /// <summary>
        /// Creates a wireless element status setting update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedStatusSettingUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a wireless element status setting update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("statussetting")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleStatusSettingUpdates(SharedStatusSettingUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleStatusSettingUpdates(updateRequestDTO, userName);

            return result;
        }
        /// <summary>
        /// Creates a wireless element system update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedSystemUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a system update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("system")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleSystemUpdates(SharedSystemUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleSystemUpdates(updateRequestDTO, userName);

            return result;
        }
        /// <summary>
        /// Creates a High Volume Data Collection Update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="SharedHighVolumeDataCollectionUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a High Volume Data Collection update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("HighVolumeDataCollection")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleHighVolumeDataCollectionUpdates(SharedHighVolumeDataCollectionUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleHighVolumeDataCollectionUpdates(updateRequestDTO, userName);

            return result;
        }
        /// <summary>
        /// Creates a reference configuration template update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="MultipleConfigurationTemplateUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a ReferenceConfigurationTemplate update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("ReferenceConfigurationTemplate")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleReferenceConfigurationTemplateUpdates(MultipleConfigurationTemplateUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleReferenceConfigurationTemplateUpdates(updateRequestDTO, userName);

            return result;
        }
        /// <summary>
        /// Creates a reset to Factory update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateRequestDTO">
        /// <see cref="MultipleUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a reset to Factory update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("ResetToFactory")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public CreateMultipleOperationResponseDTO CreateMultipleResetToFactoryUpdates(MultipleUpdateRequestDTO updateRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var result = _updateBL.CreateMultipleResetToFactoryUpdates(updateRequestDTO, userName);

            return result;
        }

        #endregion

        #region Put Http Methods
        /// <summary>
        /// Retry all failed or waiting updates.
        /// </summary>
        /// <returns>
        /// <see cref="UpdateMultipleOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="UpdateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPut("retry")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public UpdateMultipleOperationResponseDTO RetryAllFailedOrWaitingUpdates()
        {
            // This action takes no input, so which updates count as failed or waiting is decided
            // entirely by the business layer.
            return _updateBL.RetryAllFailedOrWaitingUpdates();
        }

        /// <summary>
        /// Retry an Update with an specified id.
        /// </summary>
        /// <param name="id">Id of the Update to be retried.</param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="UpdateOperationResponseDTO"/>.
        /// </response>
        [HttpPut("retry/{id}")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public UpdateOperationResponseDTO RetryUpdate(int id)
        {
            // The single-id retry passes alert: true, while the bulk retry actions pass no such
            // argument.
            return _updateBL.RetryUpdate(id, alert: true);
        }
        /// <summary>
        /// Retry multiple Updates with specfied Ids.
        /// </summary>
        /// <param name="multipleUpdateRequestDTO">
        /// Container for multiple Ids of the Update registers to be retried.
        /// </param>
        /// <returns>
        /// <see cref="UpdateMultipleOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="UpdateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPut("retry/multiple")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public UpdateMultipleOperationResponseDTO RetryMultipleUpdates(MultipleItemRequestDTO multipleUpdateRequestDTO)
        {
            // Here the ids come from the request body, whereas the multiple GET and DELETE actions
            // read them from the query string.
            return _updateBL.RetryMultipleUpdates(multipleUpdateRequestDTO);
        }
        #endregion

        #region Delete Http Methods

        /// <summary>
        /// Delete all Update registers in the Db.
        /// </summary>
        /// <returns>
        /// <see cref="DeleteMultipleOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="DeleteMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpDelete]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public DeleteMultipleOperationResponseDTO DeleteAllUpdates()
        {
            // This removes every update register with no filter, yet it needs only the editor
            // policy, the same as a single delete.
            return _updateBL.DeleteAllUpdates();
        }

        /// <summary>
        /// Delete an Update register with the specified Id.
        /// </summary>
        /// <param name="id">
        /// Id of the Update register to be deleted.
        /// </param>
        /// <returns>
        /// <see cref="DeleteOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="DeleteOperationResponseDTO"/>.
        /// </response>
        [HttpDelete("{id}")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public DeleteOperationResponseDTO DeleteUpdate(int id)
        {
            // As with RetryUpdate, only the single-id delete passes alert: true; the bulk deletes
            // do not.
            return _updateBL.DeleteUpdate(id, alert: true);
        }

        /// <summary>
        /// Delete multiple Update registers with specfied Ids.
        /// </summary>
        /// <param name="multipleUpdateRequestDTO">
        /// Container for multiple Ids of the Update registers to be deleted.
        /// </param>
        /// <returns>
        /// <see cref="DeleteMultipleOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="DeleteMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpDelete("multiple")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public DeleteMultipleOperationResponseDTO DeleteMultipleNotifications([FromQuery] MultipleItemRequestDTO multipleUpdateRequestDTO)
        {
            // DELETE takes its ids from the query string through [FromQuery], in the same way as
            // the multiple GET.
            return _updateBL.DeleteMultipleUpdates(multipleUpdateRequestDTO);
        }

        /// <summary>
        /// Creates an IP address update operation for all client wireless elements that match the request filters.
        /// <see cref="WirelessElementsCache"/> 
        /// </summary>
        /// <param name="updateIPAddressRequestDTO">
        /// <see cref="MultipleLocalIPAddressUpdateRequestDTO"/>.
        /// DTO containing the structure and required data for a IP Address update request.
        /// </param>
        /// <returns>
        /// A <see cref="CreateMultipleOperationResponseDTO"/> containing all generated <see cref="CreateOperationResponseDTO"/> for this request.
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="CreateMultipleOperationResponseDTO"/>.
        /// </response>
        [HttpPost("IPAddress")]
        [Authorize(Policy = nameof(AccessPolicies.IsEditor))]
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAddressUpdates(MultipleLocalIPAddressUpdateRequestDTO updateIPAddressRequestDTO)
        {
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            // Apart from the web server upload, this is the only create action that awaits the
            // business layer. The user name is taken from the Name claim, as in the others.
            var result = await _updateBL.CreateMultipleIPAddressUpdatesAsync(updateIPAddressRequestDTO, userName);

            return result;
        }
        #endregion
    }
}
