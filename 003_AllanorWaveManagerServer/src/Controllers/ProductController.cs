using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// "[controller]" expands to the class name without the "Controller" suffix, so every route
    /// below is rooted at api/Product.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProductController : ControllerBase
    {
        //*** READ ***
        private readonly ProductBL _productBL;
#pragma warning disable CS1591

        /// <summary>
        /// The business layer is supplied by dependency injection, and every action delegates to it
        /// without further checks.
        /// </summary>
        public ProductController(ProductBL productBL)
        {
            _productBL = productBL;
        }

#pragma warning restore CS1591
        /// <summary>
        /// Get All Product DTO's
        /// </summary>
        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ProductDTO> GetAllProductDTOs()
        {
            return _productBL.GetAllProductDTOs();
        }
        /// <summary>
        /// Get One Product DTO
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetProductDTO(string id)
        {
            ProductDTO? productDto = _productBL.GetProductDTO(id);
            // A null result from the business layer is the only case mapped to 404. Any other
            // result is returned as 200 with the DTO.
            if (productDto == null) return NotFound();
            return Ok(productDto);
        }
        /// <summary>
        /// Get Multiple Product DTO's
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>

        [HttpGet("multiple")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ProductDTO> GetMultipleProductDTOs([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // The search criteria are bound from the query string because of [FromQuery]. The
            // literal "multiple" segment outranks the "{id}" parameter in attribute routing, so
            // GET api/Product/multiple never reaches GetProductDTO with id "multiple".
            return _productBL.GetMultipleProductDTOs(multipleProductRequestDTO);
        }

        /// <summary>
        /// Get All ProductStatus DTO's
        /// </summary>
        [HttpGet("status")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ProductStatusDTO> GetAllProductStatusDTOs()
        {
            return _productBL.GetAllProductStatusDTOs();
        }
        /// <summary>
        /// Get One ProductStatus 
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpGet("status/{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetProductStatusDTO(string id)
        {
            ProductStatusDTO? statusDTO = _productBL.GetProductStatusDTO(id);
            // A null status becomes 404. The literal "status" segment keeps this route apart from
            // "{id}".
            if (statusDTO == null) return NotFound();
            return Ok(statusDTO);
        }
        /// <summary>
        /// Get Multiple ProductStatus DTO's
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>
        [HttpGet("status/multiple")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ProductStatusDTO> GetMultipleProductStatusDTOs([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return _productBL.GetMultipleProductStatusDTOs(multipleProductRequestDTO);
        }
        /// <summary>
        /// Get All Pending Product DTO's
        /// </summary>
        [HttpGet("pending")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<PendingProductDTO> GetAllPendingProductsDTOs()
        {
            return _productBL.GetAllPendingProductDTOs();
        }
        /// <summary>
        /// Get One Pending Product DTO
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpGet("pending/{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetPendingProductDTO(string id)
        {
            PendingProductDTO? pendingProductDTO = _productBL.GetPendingProductDTO(id);
            // A null pending product becomes 404. The literal "pending" segment is matched ahead
            // of the "{id}" parameter.
            if (pendingProductDTO == null) return NotFound();
            return Ok(pendingProductDTO);
        }
        /// <summary>
        /// Get Multiple Pending Product DTO's
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>
        [HttpGet("pending/multiple")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<PendingProductDTO> GetMultiplePendingProductsDTOs([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return _productBL.GetMultiplePendingProductDTOs(multipleProductRequestDTO);
        }

        //*** WRITE ***
        /// <summary>
        /// Delete All ProductDTO's
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllProductsAsync()
        {
            // The call takes no criteria, so its scope is decided entirely by the business layer.
            return await _productBL.DeleteAllProductsAsync();
        }
        /// <summary>
        /// Delete One Product DTO
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteOperationResponseDTO> DeleteProductAsync(string id)
        {
            // Product deletions are awaited, while the pending-product deletions below are
            // synchronous calls.
            return await _productBL.DeleteProductAsync(id);
        }
        /// <summary>
        /// Delete multiple ProductDTO's
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>
        [HttpDelete("multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleProductsAsync([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return await _productBL.DeleteMultipleProductsAsync(multipleProductRequestDTO);
        }
        /// <summary>
        /// Delete All Pending Product DTO's
        /// </summary>
        [HttpDelete("pending")]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteAllPendingProducts()
        {
            // This call is synchronous and returns the business-layer result directly, without an
            // IActionResult wrapper.
            return _productBL.DeleteAllPendingProducts();
        }
        /// <summary>
        /// Delete One Pending Product DTO
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpDelete("pending/{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeletePendingProduct(string id)
        {
            // The second argument is always true from this endpoint.
            return _productBL.DeletePendingProduct(id, true);
        }
        /// <summary>
        /// Delete multiple pending Product DTO's
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>
        [HttpDelete("pending/multiple")]
        [Authorize(Policy = "IsEditor")]
        public DeleteMultipleOperationResponseDTO DeleteMultiplePendingProducts([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return _productBL.DeleteMultiplePendingProducts(multipleProductRequestDTO);
        }

        /// <summary>
        /// Validate a pending product after manual review
        /// </summary>
        [HttpPut("validate")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> ValidateProductAsync([FromBody] string id)
        {
            // [FromBody] on a string means the body must be a bare JSON string such as "abc", not
            // an object wrapping the id.
            return await _productBL.ValidateProductAsync(id);
        }
        /// <summary>
        /// Validate multiple pending product after manual review
        /// </summary>
        [HttpPut("validate/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateMultipleOperationResponseDTO> ValidateMultipleProductsAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // Without [FromQuery], ApiController infers body binding for this complex type. Here
            // the criteria go in the JSON body, while the GET and DELETE "multiple" routes read
            // them from the query string.
            return await _productBL.ValidateMultipleProductsAsync(multipleProductRequestDTO);
        }
        /// <summary>
        /// Associate a discovered product 
        /// </summary>
        /// <param name="request">Association request</param>
        [HttpPost("associate")]
        [Authorize(Policy = "IsEditor")]
        public async Task<ProductAssociationResponseDTO> AssociateProductAsync(ProductAssociationRequestDTO request)
        {
            // FindFirstValue returns null when the principal has no Name claim, and
            // Convert.ToString of a null string stays null. The business layer can therefore
            // receive a null operator name.
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return await _productBL.AssociateProductAsync(request, operatorName);
        }
        /// <summary>
        /// Associate multiple discovered products
        /// </summary>
        /// <param name="request">Association multiple request</param>
        [HttpPost("associate/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<MultipleProductAssociationResponseDTO> AssociateMultipleProducts(MultipleProductAssociationRequestDTO request)
        {
            // The operator name comes from the Name claim, as in AssociateProductAsync, and may be
            // null.
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return await _productBL.AssociateMultipleProductsAsync(request, operatorName);
        }
        /// <summary>
        /// Associate multiple discovered products, no Input interface required
        /// </summary>
        /// <param name="routers">Discovered products to associate</param>
        [HttpPost("associate/discovered")]
        [Authorize(Policy = "IsEditor")]
        public async Task<MultipleProductAssociationResponseDTO> AssociateMultipleProducts(List<DiscoveredProductDTO> routers)
        {
            // This overload shares its name with the one above, which is allowed because the
            // parameter types differ and the routes are distinct. Unlike the "associate/multiple"
            // route, no operator name is read from the caller's claims here.
            return await _productBL.AssociateDiscoveredProductsAsync(routers);
        }
        /// <summary>
        /// Get M-Series Wi-Fi Scan interface data
        /// </summary>
        /// <param name="wifiScanRequestDTO"> The Wi-Fi Scan Request DTO containing the Serial Number MAC and the requested qualities </param>
        [HttpPost("GetCurrentWiFiScan")]
        [Authorize(Policy = "IsEditor")]
        public async Task<GetWiFiScanDataResultDTO> GetCurrentWiFiScanDataAsync(GetWiFiScanDataRequestDTO wifiScanRequestDTO)
        {
            return await _productBL.GetCurrentWiFiScanDataAsync(wifiScanRequestDTO);
        }
        /// <summary>
        /// Change Product LED tracking Status
        /// </summary>
        /// <param name="ledTrackingRequestDTO"> LED Tracking Request DTO containing the Product Id and the new status</param>
        [HttpPost("UpdateLedTrackingStatus")]
        [Authorize(Policy = "IsViewer")]
        public async Task<ActionResultDTO> UpdateLedTrackingStatusAsync(UpdateLedTrackingStatusRequestDTO ledTrackingRequestDTO)
        {
            // This POST accepts callers who meet only the IsViewer policy, not IsEditor.
            return await _productBL.UpdateLedTrackingStatusAsync(ledTrackingRequestDTO);
        }
        /// <summary>
        /// Change multiple Product LED tracking Status
        /// </summary>
        /// <param name="multipleLedTrackingRequestDTO"> Multiple LED Tracking Request DTO containing the Products Id and the new status</param>
        [HttpPost("UpdateLedTrackingStatus/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<MultipleActionResultDTO> UpdateMultipleLedTrackingStatusAsync(UpdateMultipleLedTrackingStatusesRequestDTO multipleLedTrackingRequestDTO)
        {
            // Like the single-product route, this accepts callers who meet only the IsViewer
            // policy.
            return await _productBL.UpdateMultipleLedTrackingStatusesAsync(multipleLedTrackingRequestDTO);
        }
        /// <summary>
        /// Run ping test from a product to a target. The target could be device or URL.
        /// </summary>
        /// <param name="request">Specify the target ip/url and other attributes</param>
        /// <returns>Ping test mesaage and status</returns>
        [HttpPost("network-tests/ping")]
        [Authorize(Policy = "IsEditor")]
        public async Task<TestActionResultDTO> RunPingTestAsync(RunPingTestRequestDTO request)
        {
            return await _productBL.RunPingTestAsync(request);
        }
        /// <summary>
        /// Run bandwidth test from a product to a target. The target could be device or URL.
        /// </summary>
        /// <param name="request">Specify the target ip/url and other attributes</param>
        /// <returns>Bandwidth test mesaage and status</returns>
        [HttpPost("network-tests/bandwidth")]
        [Authorize(Policy = "IsEditor")]
        public async Task<TestActionResultDTO> RunBandwidthTestAsync(RunBandwidthTestRequestDTO request)
        {
            return await _productBL.RunBandwidthTestAsync(request);
        }
        /// <summary>
        /// Update position for an Product (Used by Mocks only)
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        /// <param name="gnssStatusDTO">The position to save.</param>
        [HttpPut("UpdatePosition/{id}")]
        [Authorize(Policy = "IsEditor")]
        public async Task<bool> AddProductPositionAsync(string id, GnssStatusDTO gnssStatusDTO)
        {
            // The boolean from the business layer is returned as the response body as is, not
            // mapped to a status code.
            return await _productBL.UpdatePostionAsync(id, gnssStatusDTO);
        }
        /// <summary>
        /// Reboot a product.
        /// </summary>
        /// <param name="id">Unique Id of the product</param>
        [HttpPost("reboot")]
        [Authorize(Policy = "IsEditor")]
        public async Task<ActionResultDTO> RebootProduct([FromBody] string id)
        {
            // The id is read as a bare JSON string from the body, the same as the validate route.
            return await _productBL.RebootProductAsync(id);
        }
        /// <summary>
        /// Reboot multiple products.
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>
        [HttpPost("reboot/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<MultipleActionResultDTO> RebootMultipleProductsAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // Criteria are bound from the JSON body, not from the query string.
            return await _productBL.RebootMultipleProductsAsync(multipleProductRequestDTO);
        }

        /// <summary>
        /// Clear BigData of one Product (either **Logs** either **Measures** or both) 
        /// </summary>
        /// <param name="requestDTO">Clear request for the product</param>
        [HttpPost("ClearBigData")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> ClearBigDataAsync(ClearBigDataRequestDTO requestDTO)
        {
            return await _productBL.ClearBigDataAsync(requestDTO);
        }
        /// <summary>
        /// Clear BigData of Multiple Products (either **Logs** either **Measures** or both) 
        /// </summary>
        /// <param name="multipleRequestDTO">Search criteria</param>
        [HttpPost("ClearBigData/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateMultipleOperationResponseDTO> ClearMultipleBigDataAsync(ClearMultipleBigDataRequestDTO multipleRequestDTO)
        {
            return await _productBL.ClearMultipleBigDataAsync(multipleRequestDTO);
        }

        //*** WRITE ***
        /// <summary>
        /// Activate an product license.
        /// </summary>
        /// <param name="request">Product Activation Request</param>
        [HttpPut("license/activate")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> ActivateProductLicenseAsync(ActivateProductLicenseRequestDTO request)
        {
            // The activating operator is taken from the Name claim and may be null.
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return await _productBL.ActivateProductLicenseAsync(request, operatorName);
        }
        /// <summary>
        /// Activate Multiple product licenses.
        /// </summary>
        /// <param name="request">Multiple Product Activation Request</param>
        [HttpPut("license/activate/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateMultipleOperationResponseDTO> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesRequestDTO request)
        {
            // The Name claim is read once per request and applies to every product in the batch.
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return await _productBL.ActivateMultipleProductLicensesAsync(request, operatorName);
        }
        /// <summary>
        /// Deactivate an product license.
        /// </summary>
        /// <param name="productId"> Product ID</param>

        [HttpPut("license/deactivate")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> DeactivateMultipleProductLicensesAsync([FromBody] string productId)
        {
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            // The product id arrives as a bare JSON string in the body. This method shares its
            // name with the "license/deactivate/multiple" action and differs only by parameter
            // type.
            return await _productBL.DeactivateProductLicenseAsync(productId, operatorName);
        }


        /// <summary>
        /// Deactivate Multiple product licenses.
        /// </summary>
        /// <param name="multipleProductRequestDTO">Search criteria</param>

        [HttpPut("license/deactivate/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateMultipleOperationResponseDTO> DeactivateMultipleProductLicensesAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // Criteria come from the body because ApiController infers it for complex types. The
            // operator name may be null, as in the other license actions.
            string? operatorName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return await _productBL.DeactivateMultipleProductLicensesAsync(multipleProductRequestDTO, operatorName);
        }
    }
}
