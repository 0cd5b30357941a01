/*
 * Answers GET api/Health with an empty 200 OK and checks nothing else, so a reply only shows that
 * the server responds.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class HealthController(): ControllerBase
    {
        [HttpGet()]
        public IActionResult GetApplicationHealth()
        {
            return Ok();
        }
    }
}
