/*
 * Reads and writes files through LocalFileManagementInterface by object key, taken from the rest
 * of the URL after download/ or upload/. Both endpoints allow anonymous access. Each first runs
 * the same key check, which rejects rooted paths and any ".." segment before the interface is
 * called.
 */
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LocalFileManagementController : ControllerBase
    {
        private readonly LocalFileManagementInterface _localFileManagementInterface;

        public LocalFileManagementController(LocalFileManagementInterface localFileManagementInterface)
        {
            _localFileManagementInterface = localFileManagementInterface;
        }

        /// <summary>
        /// The catch-all {*objectKey} keeps slashes, so download/a/b.bin binds objectKey to
        /// "a/b.bin".
        /// </summary>
        [HttpGet("download/{*objectKey}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetObjectByKey(string objectKey)
        {
            if (!IsRelativeObjectKey(objectKey))
            {
                return BadRequest("Invalid object key.");
            }

            try
            {
                var file = await _localFileManagementInterface.GetFileAsBinary(objectKey);
                return File(file, "application/octet-stream");
            }
            catch (FileNotFoundException ex)
            {
                return NotFound(ex.Message);
            }
        }

        [HttpPut("upload/{*objectKey}")]
        [AllowAnonymous]
        public async Task<IActionResult> UploadFile(string objectKey)
        {
            if (!IsRelativeObjectKey(objectKey))
            {
                return BadRequest("Invalid object key.");
            }

            try
            {
                // The raw request body stream is handed over as the file content.
                await _localFileManagementInterface.UploadFileAsync(Request.Body, objectKey);

                return Ok("File uploaded successfully!");
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal Server Error : " + e.Message);
            }
        }

        private static bool IsRelativeObjectKey(string objectKey)
        {
            if (objectKey == null)
            {
                return true;
            }

            if (Path.IsPathRooted(objectKey))
            {
                return false;
            }

            // Both separators are split: "a/../b" and "a\..\b" are rejected, while "a/..b" passes
            // because its segment is "..b".
            return !objectKey.Split('/', '\\').Any(segment => segment == "..");
        }
    }
}
