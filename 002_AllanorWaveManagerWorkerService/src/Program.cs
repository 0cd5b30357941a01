/*
 * Entry point that reads a client identifier from launch settings and, by its first argument,
 * installs, uninstalls or tests that client's databases and then exits. With no mode argument, it
 * installs the databases and runs a Windows-service host with Kestrel and Startup.
 */
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.WorkerService.Services.InstallServices;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.Reflection;

namespace Allanor.WaveManager.WorkerService
{
    /// <summary>
    /// Defines the main execution class
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Program entry point
        /// </summary>
        /// <param name="args"></param>
        private static void Main(string[] args)
        {
            // clientId consistent
            string? inputClientId = LaunchSettingService.GetClientId();
            // Every mode needs the client identifier, since database installation and checks are
            // scoped to it.
            if (!String.IsNullOrEmpty(inputClientId))
            {
                // Only the first argument selects a mode, compared case-insensitively, so
                // "--INSTALL" also matches.
                if (args.Length > 0 && args[0].Equals("--install", StringComparison.OrdinalIgnoreCase))
                {
                    // Install WaveManager database
                    InstallService installService = new InstallService(inputClientId);
                    installService.Install();
                    bool allDbOk = (new DatabaseManager(inputClientId)).AreAllDatabasesOK();
                    // Exit code 0 when every database checks out after installation, 60 otherwise;
                    // Exit ends the process, so the return is not reached.
                    System.Environment.Exit(allDbOk ? 0 : 60);
                    return;
                }
                else if (args.Length > 0 && args[0].Equals("--uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    // Uninstall WaveManager database
                    Console.WriteLine($">>> WorkerService: Uninstalling databases for client {inputClientId}");
                    InstallService installService = new InstallService(inputClientId);
                    installService.Uninstall();
                    return;
                }
                else if (args.Length > 0 && args[0].Equals("--test-connection", StringComparison.OrdinalIgnoreCase))
                {
                    // Test connection to all WaveManager databases
                    bool allDbOk = (new DatabaseManager(inputClientId)).AreAllDatabasesOK();
                    System.Environment.Exit(allDbOk ? 0 : 60);
                    return;
                }
                
                // Install WaveManager database
                InstallService service = new InstallService(inputClientId);
                // With no recognised mode argument, the databases are still created or updated
                // before the host starts, so the hosted service's database check at start-up can
                // pass.
                service.Install();

                var host = Host.CreateDefaultBuilder(args)
                    .UseWindowsService() 
                    .ConfigureWebHostDefaults(webBuilder =>
                    {
                        webBuilder.UseStartup<Startup>();

                        string serverName = Assembly.GetEntryAssembly()?.GetName().Name ?? "Allanor.WaveManager.WorkerService";
                        // Kestrel endpoints come from the launch-setting section named after the
                        // entry assembly, for example Kestrel:Allanor.WaveManager.WorkerService
                        // when the fallback name applies.
                        IConfigurationSection kestrelConfig = (LaunchSettingService.GetLaunchSettingConfiguration().GetSection($"Kestrel:{serverName}"));

                        webBuilder.ConfigureKestrel(options =>
                        {
                            options.Configure(kestrelConfig);
                        });
                    })
                    .ConfigureServices((services) =>
                    {
                        // Its start validates the databases and starts the operational scheduler.
                        services.AddHostedService<Services.OperationalServices.OperationalHostedService>();
                    })
                    .Build();
                host.Run();
            }
            else
            {
                // Only a message is written; Main then returns normally, so the process exit code
                // is 0.
                Console.Write("Error : Cannot start a worker service using an empty or null client identifier !");
            }
        }
    }
}
