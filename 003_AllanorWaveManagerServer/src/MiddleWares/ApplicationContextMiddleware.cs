using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.K8sServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Shared.DeploymentManagers;

namespace Allanor.WaveManager.Server.MiddleWares
{
    /// <summary>
    /// Fills the scoped ApplicationContext of each request: where the browser reached the server,
    /// the associated client id and the endpoint of the worker service the interfaces call.
    /// </summary>
    public class ApplicationContextMiddleware
    {
        private readonly RequestDelegate _next;

        public ApplicationContextMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext httpContext, ApplicationContext applicationContext, IDeploymentManager deploymentManager)
        {
            applicationContext.RequestHost = httpContext.Request.Host.Value;
            applicationContext.RequestScheme = httpContext.Request.Scheme;

            if (deploymentManager.AreMultiOrganisationsAllowed)
            {
                // One worker service per organization, reached through its cluster service.
                applicationContext.AssociatedClientId = httpContext.User?.FindFirst(JwtService.ASSOCIATED_CLIENT_ID_CLAIM)?.Value;
                applicationContext.AssociatedWorkerServiceEndpoint = string.IsNullOrEmpty(applicationContext.AssociatedClientId)
                    ? string.Empty
                    : K8sFactory.GetFormattedK8sServiceName(applicationContext.AssociatedClientId);
            }
            else
            {
                // On premise: the client id and the worker endpoint of the launch settings.
                applicationContext.AssociatedClientId = LaunchSettingService.GetClientId();
                string assemblyName = typeof(ApplicationContextMiddleware).Assembly.GetName().Name!;
                applicationContext.AssociatedWorkerServiceEndpoint = LaunchSettingService.GetInterServiceRemoteEndpointUrl(assemblyName);
            }

            await _next(httpContext);
        }
    }
}
