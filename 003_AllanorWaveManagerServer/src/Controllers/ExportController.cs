/*
 * Turns a product export request into a file download. The request body goes to ExportBL, which
 * returns the exported content as a memory stream or null, and the requested format then picks the
 * content type sent with the bytes. A null stream or an unlisted format ends in 404 Not Found, and
 * callers need the IsViewer policy.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Export;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ExportController : ControllerBase
    {
        private readonly ExportBL _exportBL;

        public ExportController(ExportBL exportBL)
        {
            _exportBL = exportBL;
        }

        [HttpPost("Products")]
        [Authorize(policy: "IsViewer")]
        public IActionResult ExportProducts( ExportProductRequestDTO exportProductRequestDTO)
        {
            // The whole request DTO goes to the business layer; a null result skips the switch and
            // falls through to the NotFound at the end.
            MemoryStream? memoryStream = _exportBL.GetExportedProductStream(exportProductRequestDTO);
            if( memoryStream != null )
            {
                // The content type comes from the format in the request, not from the stream, so
                // it matches the bytes only if ExportBL wrote that same format.
                switch (exportProductRequestDTO.Eformat)
                {
                    case EExportFormat.Html:
                        {
                            // ToArray copies only the written Length, not the whole internal
                            // buffer, so the download carries no trailing bytes
                            // past the content.
                            return File(memoryStream.ToArray(), "text/html");
                        }
                    case EExportFormat.Csv:
                        {
                            return File( memoryStream.ToArray(), "text/csv");
                        }
                    case EExportFormat.Excel:
                        {
                            return File(memoryStream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                        }
                    case EExportFormat.Odt:
                        {
                            // Not implemented yet
                            return null;
                        }
                    default:
                        return NotFound();
                }
            }


            return NotFound();
        }

    }
}
