/*
 * Runs the server either as a one-shot command-line tool or as a long-running OS service hosting
 * the web application. Main checks the first argument for install, uninstall, database test or
 * JSON import switches; each one does its work and exits the process. With no matching switch, it
 * checks the databases, exits with code 60 if they are invalid, and otherwise builds a generic
 * host. The host integrates with Windows services or systemd and runs Startup together with
 * OperationalHostedService. Startup registers the services and builds the HTTP pipeline.
 */
using Allanor.WaveManager.Server.MiddleWares;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.DatabaseServices;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.ExportServices;
using Allanor.WaveManager.Server.Hubs;
using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Server.Services.InstallServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Allanor.WaveManager.ServerService
{
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Only args[0] is matched, case-insensitively through ToLower, so "--INSTALL" also
            // works; an unknown switch falls through to normal service startup.
            if (args.Length > 0)
            {
                // Installation CLI
                if (args[0].ToLower() == "--install")
                {
                    InstallService installer = new InstallService();
                    installer.Install();
                    // Environment.Exit ends the process here, so the host below is never built
                    // after an install or uninstall.
                    Environment.Exit(0);
                }
                else if (args[0].ToLower() == "--uninstall")
                {
                    InstallService installer = new InstallService();
                    installer.Uninstall();
                    Environment.Exit(0);
                }
                else if (args[0].ToLower() == "--test-connection")
                {
                    DatabaseService databaseService = new DatabaseService();
                    if (!databaseService.AreAllDatabasesOK())
                    {
                        // Exit code 60 reports a failed database check to the caller; normal
                        // startup uses the same code.
                        Environment.Exit(60);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                else if (args.Length > 1 && args[0].ToLower() == "--import-json-data")
                {
                    DatabaseService databaseService = new DatabaseService();
                    databaseService.ImportJsonData(args[1]);
                    Environment.Exit(0);
                }
            }

            // The database check runs again before the host is built, so the service never starts
            // against an invalid database.
            DatabaseService databasesService = new DatabaseService();
            if (!databasesService.AreAllDatabasesOK())
            {
                System.Console.WriteLine("Cannot start the service, the database is invalid !");
                Environment.Exit(60);
            }

            var builder = Host.CreateDefaultBuilder(args);

            // Windows gets service lifetime plus the event log logging provider; any other OS uses
            // systemd integration.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                System.Console.WriteLine("Configured to use windows service.");
                builder.UseWindowsService()
                    .ConfigureLogging(logging =>
                    {
                        logging.AddEventLog();
                    });
            }
            else
            {
                System.Console.WriteLine("Configured to use systemd service.");
                builder.UseSystemd();
            }

            // RunAsync completes only when the host shuts down, after OperationalHostedService and
            // the web server have stopped.
            await builder.ConfigureWebHostDefaults(webBuilder =>
                 {
                     webBuilder.UseStartup<Startup>();
                 })
                .ConfigureServices(services =>
                {
                    services.AddHostedService<OperationalHostedService>();
                }).Build().RunAsync();
            // This runs only after the host has stopped and blocks on console input before
            // returning 0.
            System.Console.ReadLine();
            return 0;
        }
    }

    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        private IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddHttpContextAccessor();

            services.AddLocalization();

            services.AddAutoMapper(typeof(Startup));

            services.AddIdentityConfiguration();
            services.AddPolicyAuthorizationConfiguration();

            // configure jwt authentication
            services.AddJwtAuthentication();

            services.AddSignalR();

            services.AddControllersWithViews();
            services.AddSwaggerGen(option =>
            {
                option.SwaggerDoc("v1", new OpenApiInfo { Title = "WMServiceRest", Version = "v1" });
            });

            services.AddRazorPages();

            // Adds application/octet-stream to the default compressible MIME types, so binary
            // responses are compressed too.
            services.AddResponseCompression(opts =>
            {
                opts.MimeTypes = Microsoft.AspNetCore.ResponseCompression.ResponseCompressionDefaults
                .MimeTypes.Concat(new[] { "application/octet-stream" });
            });

            // Each of these singletons is created once and shared by every request and by the
            // hosted service.
            services.AddSingleton<OperationalSchedulerService>();

            services.AddSingleton<CollectService>();
            services.AddSingleton<UpdateService>();
            services.AddSingleton<InterfaceService>();
            services.AddSingleton<AlarmService>();
            services.AddSingleton<NotificationService>();
            services.AddSingleton<SyslogService>();

            services.AddSingleton<IOperationnalRepository, OperationnalRepository>();
            services.AddSingleton<ISyslogRepository, SyslogRepository>();

            services.AddSingleton<SignalRService>();
            services.AddSingleton<SignalRHandlerService>();
        
            // Every concrete class in this assembly that implements ISingletonBL is registered
            // under its own type, so consumers must request the concrete class rather than the
            // interface.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
            var tyeps = types.Where(tpe => typeof(ISingletonBL).IsAssignableFrom(tpe) && !tpe.IsAbstract && tpe.IsClass);
            foreach (var type in tyeps)
            {
                services.AddSingleton(type);
            }

            // The same scan for IScopedBL registers one instance per request scope; a class
            // implementing both interfaces is registered twice, and the later scoped registration
            // wins on resolution.
            var stypes = types.Where(tpe => typeof(IScopedBL).IsAssignableFrom(tpe) && !tpe.IsAbstract && tpe.IsClass);
            foreach (var type in stypes)
            {
                services.AddScoped(type);
            }

            services.AddSingleton<ExportService>();
            services.AddSingleton<JwtService>();
            services.AddSingleton<IRefreshTokenRepository, InMemoryRefreshTokenRepository>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Response compression comes first so it wraps every response produced by the later
            // middleware.
            app.UseResponseCompression();
            // Development shows detailed errors, WebAssembly debugging and Swagger at /swagger;
            // other environments use the /Error handler and HSTS.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseWebAssemblyDebugging();
                app.UseSwagger();
                app.UseSwaggerUI(c =>
                {
                    c.SwaggerEndpoint("/swagger/v1/swagger.json", "WMServiceRest v1");
                });
            }
            else
            {
                app.UseExceptionHandler("/Error");
                app.UseHsts();
            }


            // Blazor framework and static files are served before routing, so those requests never
            // reach authentication or endpoints.
            app.UseBlazorFrameworkFiles();
            app.UseStaticFiles();

            app.UseRouting();

            // Authentication and authorization must sit between UseRouting and UseEndpoints so
            // they can read the selected endpoint's metadata.
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapRazorPages();
                endpoints.MapControllers();
                // SignalRService pushes to clients connected here through IHubContext<AlertHub>.
                endpoints.MapHub<AlertHub>("/alertHub");
                // Any unmatched path returns index.html, so the client app handles its own routes.
                endpoints.MapFallbackToFile("index.html");
            });
        }
    }
}
