/*
 * Configures and starts the WebAssembly client. It registers the root component and two named
 * HttpClients on the host base address, and only "withauth" runs through AuthorizedMessageHandler.
 * It also registers the local implementations of the shared manager and component abstractions,
 * modal, toast, local storage and localization services, the role policies, and the session,
 * storage and authentication-state singletons. By reflection, every concrete class in the assembly
 * implementing IBaseHttpService becomes a singleton, and then the host is built and run.
 */
using Allanor.WaveManager.Client.Handlers;
using System.Reflection;
using Allanor.WaveManager.Client.Components.DashboardChartComponents;
using Allanor.WaveManager.Client.Components.LicenseComponents;
using Allanor.WaveManager.Client.Components.ProductAssociationComponents;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.Policies;
using Blazored.LocalStorage;
using Blazored.Modal;
using Blazored.Toast;
using BlazorDownloadFile;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace Allanor.WaveManager.Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("app");

        // AddHttpMessageHandler resolves the handler from the container whenever a handler chain
        // is built, so it is transient. Its singleton dependencies are registered further down,
        // which works because resolution happens only when a client is created.
        builder.Services.AddTransient<AuthorizedMessageHandler>();
        // Supply HttpClient instances that include access tokens when making requests to the server project
        builder.Services.AddHttpClient("withauth", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress)).
                         AddHttpMessageHandler<AuthorizedMessageHandler>();
        // Clients from "withoutauth" send no Authorization header and skip SessionHandler's error
        // handling.
        builder.Services.AddHttpClient("withoutauth", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress));
        
        // Singleton Handler
        builder.Services.AddSingleton<IDeploymentManager, LocalDeploymentManager>();
        builder.Services.AddSingleton<BaseLicenseStateChartComponent, LocalLicenseStateChartComponent>();
        builder.Services.AddSingleton<BaseProductAssociationComponent, LocalProductAssociationComponent>();
        builder.Services.AddSingleton<BaseProductLicenseUpdateComponent, LocalProductLicenseUpdateComponent>();
        builder.Services.AddSingleton<ILicensedFeatureManager, LocalLicensedFeatureManager>();

        // With optional set to false, a missing appsettings.json is an error rather than silently
        // ignored.
        builder.Configuration.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);

        builder.Services.AddBlazoredModal();
        builder.Services.AddLocalization(options => { options.ResourcesPath = "Resources"; });
        builder.Services.AddBlazoredToast();
        builder.Services.AddBlazoredLocalStorage();

        #region - Add authentication support -

        // Policies are looked up by these string names, so a name must match exactly wherever it
        // is requested.
        builder.Services.AddAuthorizationCore(config =>
        {
            config.AddPolicy("IsAdministrator", Policies.IsAdministratorPolicy());
            config.AddPolicy("IsEditor", Policies.IsEditorPolicy());
            config.AddPolicy("IsViewer", Policies.IsViewerPolicy());
        });

        // Register BlazorDownload.
        builder.Services.AddBlazorDownloadFile();
        builder.Services.AddSingleton<SignalManager>();
        builder.Services.AddSingleton<SessionHandler>();
        builder.Services.AddSingleton<LocalStoreService>();
        // Authorization checks read the user's state from this provider, and as a singleton one
        // instance serves the whole application lifetime.
        builder.Services.AddSingleton<AuthenticationStateProvider, WMAuthenticationStateProvider>();
        // Add service contain all static region
        foreach (var tpe in Assembly.GetExecutingAssembly().GetTypes().Where(tpe => typeof(IBaseHttpService).IsAssignableFrom(tpe) && !tpe.IsAbstract && tpe.IsClass))
            builder.Services.AddSingleton(tpe);
        // Only Error and above reach the logging system; the Console.WriteLine output in
        // AuthorizedMessageHandler is not affected by this level.
        builder.Logging.SetMinimumLevel(LogLevel.Error);

        #endregion 
        
        // All registrations must come before Build, because services added afterwards are not part
        // of the built container.
        var host = builder.Build();
        await host.RunAsync();
    }
}
