/*
 * Serves and stores files by object key through LocalFileManagementInterface, and both endpoints
 * accept anonymous callers. A download loads the whole file into memory and sends it as generic
 * binary, while an upload hands the raw request body stream to the interface. Errors are mapped to
 * HTTP status codes, with the exception message in the response body.
 */
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/LocalFileManagement")]
    [ApiController]
    public class LocalFileManagementController(LocalFileManagementInterface localFileManagementInterface) :
        ControllerBase
    {
        // Fields
        private readonly LocalFileManagementInterface _localFileManagementInterface = localFileManagementInterface;


        /// <summary>
        /// Known LocalFileManagement Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpGets
        [HttpGet("download/{*objectKey}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetObjectByKey(String objectKey)
        {
            try
            {
                // The catch-all {*objectKey} keeps slashes, so download/maps/a.bin gives the key
                // "maps/a.bin"; the file is then read fully into a byte array.
                Byte[] fileContents = await _localFileManagementInterface.GetFileAsBinary(objectKey);
                return File(fileContents, "application/octet-stream");
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Only a missing file becomes a 404; any other exception from the read is not
                // caught here.
                return NotFound(ex.Message);
            }
        }
        #endregion


        /// <summary>
        /// Other LocalFileManagement Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpPosts and HttpPuts
        [HttpPut("upload/{*objectKey}")]
        [AllowAnonymous]
        public async Task<IActionResult> UploadFile(String objectKey)
        {
            try
            {
                await _localFileManagementInterface.UploadFileAsync(Request.Body, objectKey);
                return Ok("File uploaded successfully!");
            }
            catch (System.Exception ex)
            {
                // Unlike the download action, every exception here becomes a 500, with the
                // exception message appended to the response text.
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal Server Error : " + ex.Message);
            }
        }
        #endregion
    }
}
