using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Allanor.WaveManager.Communication.Services.EmailServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.DatabaseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.ActionServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.BigDataServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DatabaseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices.LocalLicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices.LocalClientServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.IO.Compression;
using System.Reflection;

namespace Allanor.WaveManager.WorkerService
{
    /// <summary>
    /// Defines the startup class
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Gets the application configuration
        /// </summary>
        private IConfiguration Configuration { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="Startup"/>
        /// </summary>
        /// <param name="configuration">The application configuration</param>
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// This method gets called by the runtime. Use this method to add services to the container
        /// </summary> 
        /// <param name="services">The collection of application services</param> 
        public void ConfigureServices(IServiceCollection services)
        {
            // For controllers
            services.AddHttpContextAccessor();

            // For globalization
            services.AddLocalization();

            // Controllers
            services.AddControllers();

            // SignalR
            services.AddSignalR(options => options.EnableDetailedErrors = true);

            services.AddResponseCompression(opts =>
            {
                // Octet-stream payloads are added to the default compressible types so binary
                // responses are compressed as well.
                opts.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(
                    new[] { "application/octet-stream" });
            });

            // Services to provide data acces and business features
            // ... Operational services are singleton !
            services.AddSingleton<IOperationalSchedulerService, OperationalSchedulerService>();
            services.AddSingleton<ICollectService, CollectService>();
            services.AddSingleton<IUpdateService, UpdateService>();
            services.AddSingleton<IActionService, ActionService>();
            services.AddSingleton<IDiscoveryService, DiscoveryService>();
            services.AddSingleton<IAlarmService, AlarmService>();
            services.AddSingleton<INotificationService, NotificationService>();
            services.AddSingleton<IDatabaseService, DatabaseService>();
            services.AddSingleton<IBigDataService, BigDataService>();
            services.AddSingleton<IDeploymentService, DeploymentService>();
            services.AddSingleton<IDeploymentManager, LocalDeploymentManager>();
            services.AddSingleton<ILicensedFeatureManager, LocalLicensedFeatureManager>();

            // Defines if the node client will communicate with SignalR or MQTT
            services.AddSingleton<IClientManagerInterface, LocalClientManagerInterface>();
            // Each operational service interface in this block must stay registered, since the
            // scheduler resolves every IOperationalService-derived interface in this assembly and
            // fails on any that is missing.
            services.AddSingleton<IInterServiceSignalClient, SignalRInterServiceSignalClient>();
            services.AddSingleton<IMqttClientService, LocalMqttClientService>();
            services.AddSingleton<ILicenseService, LocalLicenseService>();
            services.AddSingleton<LocalFileManagementInterface>();

            // Defines all REST ressources to use
            services.AddSingleton<IEmailService, EmailService>();

            // Data access object services
            services.AddSingleton<IOperationalRepository, OperationalRepository>();
            services.AddSingleton<IBigDataRepository, BigDataRepository>();
            services.AddSingleton<ISharedRepository, SharedRepository>();

            // Services accessing to databases
            services.AddSingleton<ApplicationContext>(new ApplicationContext() { AssociatedClientId = LaunchSettingService.GetClientId() });

            // Business logic services
            Type[] availableTypes = Assembly.GetExecutingAssembly().GetTypes();
            // Every concrete class implementing IWmWorkerBL in this assembly is registered by its
            // own type, so it must be resolved by the class, not by the interface.
            var worketBLServices = availableTypes.Where(tpe => typeof(IWmWorkerBL).IsAssignableFrom(tpe) && !tpe.IsAbstract && tpe.IsClass);
            foreach (Type blServiceType in worketBLServices)
            {
                services.AddSingleton(blServiceType);
            }

            // Configure HttpClient
            services.AddHttpClient();
        }

        /// <summary>
        /// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.:
        /// </summary>
        /// <param name="app">Provides application components</param>
        /// <param name="env">Provides informations about the web hosting environment an application is running</param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Compression is placed first so it wraps responses from every later middleware,
            // including controllers and the hub.
            app.UseResponseCompression();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error");
                // The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            // Routing must precede UseEndpoints so controller and hub endpoints can be matched.
            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                // The hub path is what other services connect to for inter-service alerts.
                endpoints.MapHub<InterServiceAlertHub>("/interServiceAlertHub");
            });
        }
    }

}
