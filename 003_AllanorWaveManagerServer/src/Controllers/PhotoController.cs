/*
 * Serves product photos by asking PhotoBL for a product's photo name and turning it into a PNG
 * location under the configured model photos folder. The large and small routes differ only in the
 * "small_" file-name prefix. GetPhoto then either redirects to an absolute http or https URL or
 * returns the location as a file.
 */
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PhotoController : ControllerBase
    {
        private readonly PhotoBL _photoBL;

        public PhotoController(PhotoBL photoBL)
        {
            _photoBL = photoBL;
        }

        [HttpGet("large/{productCode}")]
        public IActionResult GetLargePhoto(int productCode)
        {
            string photo = _photoBL.GetProductPhoto(productCode);
            // For a photo name "p" and folder "F", this gives "F/p.png"; the small variant gives
            // "F/small_p.png".
            string catalogPhotoUrl = LaunchSettingService.GetModelPhotosFolderUrl() + "/" + photo + ".png";
            return GetPhoto(catalogPhotoUrl);
        }

        [HttpGet("small/{productCode}")]
        public IActionResult GetSmallPhoto(int productCode)
        {
            string photo = _photoBL.GetProductPhoto(productCode);
            string catalogPhotoUrl = LaunchSettingService.GetModelPhotosFolderUrl() + "/small_" + photo + ".png";
            return GetPhoto(catalogPhotoUrl);
        }

        private IActionResult GetPhoto(string catalogPhotoUrl)
        {
            if (string.IsNullOrEmpty(catalogPhotoUrl))
            {
                return NotFound();
            }
            // The scheme check sends only http and https URLs to the client as a redirect, so the
            // browser fetches them itself.
            if (Uri.TryCreate(catalogPhotoUrl, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // we are connected to a WEB CATALOGUE
                return Redirect(catalogPhotoUrl);
            }
            // Anything that is not an absolute web URL is passed to ControllerBase.File as a
            // virtual path, which is resolved through the app's web root file provider and served
            // as image/png.
            return File(catalogPhotoUrl, "image/png");
        }
    }
}
