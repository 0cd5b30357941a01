/*
 * Sets up the ASP.NET Core service container and request pipeline. ConfigureServices registers
 * identity, JWT authentication, policies, SignalR, MVC and Razor Pages. It also registers the
 * operational service interfaces, local managers and signal services as singletons, the
 * repositories and ApplicationContext as scoped, and every concrete business logic class found by
 * reflection. Configure orders the middleware as follows: compression, framework and static files,
 * routing, authentication, authorization, then ApplicationContextMiddleware. It then maps
 * controllers, Razor Pages, two SignalR hubs and a fallback to index.html for the WebAssembly
 * client.
 */
using System.Reflection;
using System.Threading.RateLimiting;
using Allanor.WaveManager.Communication.Services;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Microsoft.AspNetCore.HttpOverrides;
using Allanor.WaveManager.Communication.Services.EmailServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Hubs;
using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Server.MiddleWares;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.InterServiceSignalInterfaceServices;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.ActionServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DatabaseServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DeploymentServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DiscoveryServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.LicenseServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.MqttServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.UpdateServiceInterfaces;
using Allanor.WaveManager.Server.Services.SignalMapperServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.ResponseCompression;
using LocalClientManagerInterface = Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices.LocalClientManagerInterface;

namespace Allanor.WaveManager.Server;

public class Startup
{
    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;
    }
    
    private IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        // HttpContext access
        services.AddHttpContextAccessor();
        
        //  Add localisation
        services.AddLocalization();

        // AutoMapper
        services.AddAutoMapper(cfg => { }, typeof(Startup).Assembly);
        
        // Add identity
        services.AddIdentityConfiguration();
        
        // Add policy definition
        services.AddPolicyAuthorizationConfiguration();
        
        // Authentication configuration
        services.AddJwtAuthentication();

        // Add SignalR
        services.AddSignalR(options =>
        {
            // Sends the details of exceptions thrown in hub methods to the calling client, instead
            // of a generic error message.
            options.EnableDetailedErrors = true;
        });

        // Configure Mvc, Controllers, view & pages
        services.AddControllersWithViews();
        services.AddRazorPages();

        // Add response compression
        services.AddResponseCompression(opts =>
        {
            // Keeps the default compressible MIME types and adds application/octet-stream, so
            // binary responses are compressed as well.
            opts.MimeTypes = ResponseCompressionDefaults
                             .MimeTypes
                             // Add custom MIME types to compress
                             .Concat(new[] {"application/octet-stream"});
        });

        // Initialization hosted services
        services.AddSingleton<Services.InitServices.IInitSchedulerService, Services.InitServices.InitSchedulerService>();
        
        //
        // Operational services
        //
        
        // License service
        services.AddSingleton<ILicenseServiceInterface, LicenseServiceInterface>();
        
        // MQTT Client Service
        services.AddSingleton<IMqttClientServiceInterface, MqttClientServiceInterface>();
        
        // Collect Service
        services.AddSingleton<ICollectServiceInterface, CollectServiceInterface>();
        
        // Update Service
        services.AddSingleton<IUpdateServiceInterface,UpdateServiceInterface>();
    
        // Actions service
        services.AddSingleton<IActionServiceInterface, ActionServiceInterface>();
        
        // Alarm service
        services.AddSingleton<IAlarmServiceInterface, AlarmServiceInterface>();
        
        // Notification service
        services.AddSingleton<INotificationServiceInterface, NotificationServiceInterface>();
        
        // Discovery service
        services.AddSingleton<IDiscoveryServiceInterface, DiscoveryServiceInterface>();
        
        // Database service
        services.AddSingleton<IDatabaseServiceInterface, DatabaseServiceInterface>();
        
        // Deployment service
        services.AddSingleton<IDeploymentServiceInterface, DeploymentServiceInterface>();
        
        // Local deployment manager
        services.AddSingleton<IDeploymentManager, LocalDeploymentManager>();
        
        // Local licensed feature manager
        services.AddSingleton<ILicensedFeatureManager, LocalLicensedFeatureManager>();

        // Client manager interface
        services.AddSingleton<IClientManagerInterface, LocalClientManagerInterface>();

        // Inter service signal clients
        services.AddSingleton<IInterServiceSignalClient, SignalRInterServiceSignalClient>();
        
        // Local File management interface
        services.AddSingleton<LocalFileManagementInterface>();

        // Email service interface
        services.AddSingleton<IEmailService, EmailService>();

        // Repositories services
        services.AddScoped<IOperationalRepository, OperationalRepository>();
        // Scoped repositories get one instance per request scope. A singleton registered above
        // cannot take one in its constructor and must create a scope to use it.
        services.AddScoped<IBigDataRepository, BigDataRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<ISharedRepository, SharedRepository>();

        // Signal mapper services
        services.AddSingleton<ISignalMapperService, SignalMapperService>();
        
        // Handler
        services.AddSingleton<ISignalRHandlerService, SignalRHandlerService>();
        // Connection tracker
        services.AddSingleton<ISignalRConnectionTracker, SignalRConnectionTracker>();

        // Context for on going operation
        services.AddScoped<ApplicationContext>();

        // Business logic services
        Type[] types = Assembly.GetExecutingAssembly().GetTypes();
        // Registers every non-abstract class in this assembly that implements IWmServerBL as a
        // scoped service under its own class type, not the interface. Consumers must therefore
        // request the concrete class, and a new business logic class is picked up without any edit
        // here.
        var blTypes = types.Where(tpe =>
                                      typeof(IWmServerBL).IsAssignableFrom(tpe) &&
                                      !tpe.IsAbstract &&
                                      tpe.IsClass);
        foreach (var blTpe in blTypes)
        {
            services.AddScoped(blTpe);
        }

        // Product export renderer
        services.AddSingleton<Services.ExportServices.ExportService>();

        // Add jwt service
        services.AddSingleton<JwtService>();

        // Client factory
        services.AddHttpClient();
    }
    
    
    /// <summary>
    /// Each request passes through middleware in the order it is added here, so moving a call
    /// changes which stages see the request.
    /// </summary>
    public void Configure(
        IApplicationBuilder app,
        IWebHostEnvironment env)
    {
        // Response compression
        app.UseResponseCompression();
        
        // In Development, errors show full exception pages and the browser debugging proxy for the
        // WebAssembly client is enabled. Elsewhere, errors re-execute the /Error path, and HSTS
        // headers tell browsers to use only HTTPS.
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
            app.UseWebAssemblyDebugging();
        }
        else
        {
            app.UseExceptionHandler("/Error");
            app.UseHsts();
        }

        // Serves the WebAssembly client's framework files, then other files from the web root. A
        // request answered here ends before routing and authorization, so these files need no
        // login.
        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();

        // Routing must come before authentication and authorization so that authorization can read
        // the selected endpoint's policy metadata.
        app.UseRouting();

        // Authentication & authorization
        app.UseAuthentication();
        // ApplicationContextMiddleware runs after this, so it only sees requests whose user has
        // already been authenticated from the token and whose endpoint policy has passed.
        app.UseAuthorization();

        // Application context
        app.UseMiddleware<ApplicationContextMiddleware>();

        app.UseEndpoints(endpoints =>
        {
            endpoints.MapRazorPages();
            endpoints.MapControllers();
            // The client alert hub accepts only WebSocket connections and closes a connection once
            // its authentication expires, so the client must reconnect after renewing its login.
            // The inter-service hub mapped after it keeps the default transports and settings.
            endpoints.MapHub<ClientAlertHub>("/clientAlertHub",options => {
                options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets;
                options.CloseOnAuthenticationExpiration = true;
            });            endpoints.MapHub<InterServiceAlertHub>("/interServiceAlertHub");
            // Any request that matched nothing and whose path has no file extension gets
            // index.html, so the WebAssembly client handles its own routes on a reload or deep
            // link.
            endpoints.MapFallbackToFile("index.html");
        });
    }
}
