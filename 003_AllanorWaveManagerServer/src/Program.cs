using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Server;
using Allanor.WaveManager.Server.Services.InitServices;

public class Program
{
    private static void Main(string[] args)
    {
        // The PostgreSQL contexts store timestamps of unspecified kind, as 006 PostgreSqlBigDataDbContext
        // says; the switch is process-wide and must be set before Npgsql first runs, which in this
        // program is the user context (identity), not the big data one.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        // Runs under the Windows service control manager when started as a service; when started
        // from a console it behaves as a normal console host.
        IHostBuilder hostBuilder = Host.CreateDefaultBuilder(args)
                                       .UseWindowsService()
                                       .ConfigureWebHostDefaults(webBuilder =>
                                       {
                                           webBuilder.UseStartup<Startup>();
                                           
                                           string assemblyName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Allanor.WaveManager.Server";
                                           // Kestrel endpoints come from the launch-setting
                                           // section keyed by the entry assembly name, so renaming
                                           // the assembly silently changes which section is read.
                                           IConfigurationSection kestrelConfig = LaunchSettingService.GetLaunchSettingConfiguration().GetSection("Kestrel:" + assemblyName);
                                           
                                           webBuilder.ConfigureKestrel(options =>
                                           {
                                               options.Configure(kestrelConfig);
                                           });
                                       })
                                       .ConfigureServices(services =>
                                       {
                                           // Initialization work runs as a hosted service, so it
                                           // starts with the host and not on first request.
                                           services.AddHostedService<InitHostedService>();
                                       });

        hostBuilder.Build().Run();
    }
}
