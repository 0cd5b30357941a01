/*
 * Serves the product catalogs and the current catalog version under Policies.IsViewer, and
 * replaces the catalogs from an uploaded file under Policies.IsAdministrator, delegating each call
 * to CatalogBL.
 */
using Allanor.WaveManager.Shared.Policies;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Catalogs;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CatalogController : ControllerBase
    {
        private readonly CatalogBL _catalogBL;
        public CatalogController(CatalogBL catalogBL)
        {
            this._catalogBL = catalogBL;
        }

        [HttpGet]
        [Authorize(Policy = Policies.IsViewer)]
        public IEnumerable<CatalogDTO> GetAllCatalogDTOs()
        {
            return _catalogBL.GetAllCatalogDTOs();
        }

        [HttpGet("Version")]
        [Authorize(Policy = Policies.IsViewer)]
        public CatalogVersionDTO GetCurrentCatalogVersion()
        {
            return _catalogBL.GetCurrentCatalogVersion();
        }

        [HttpPut]
        [Authorize(Policy = Policies.IsAdministrator)]
        public async Task<UpdateOperationResponseDTO> UpdateProductCatalogs(IFormFile file)
        {
            // The whole upload, bound from form data, is buffered in memory first.
            // UpdateProductCatalogs runs synchronously on that buffer, and the using block
            // disposes the stream only after the call returns.
            using (var stream = new MemoryStream())
            {
                await file.CopyToAsync(stream);
                return _catalogBL.UpdateProductCatalogs(stream);
            }
        }
    }
}
