/*
 * Declares an API controller routed at api/DeploymentService, which holds a deployment service
 * supplied through constructor injection.
 */
using Microsoft.AspNetCore.Mvc;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;


namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DeploymentServiceController : ControllerBase
    {
        private readonly IDeploymentService _deploymentService;

        public DeploymentServiceController(IDeploymentService deploymentService)
        {
            _deploymentService = deploymentService;
        }
    }
}
