/*
 * Configures the syslog context for SQL Server, reading the GlobalSyslogContext and
 * OsRelatedSyslogContext keys in place of the operational ones. The rest follows the operational
 * SQL Server context, including a static cache that keeps the first built string until restart.
 */
using Microsoft.EntityFrameworkCore;

using System.Text;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    public class MsSqlSyslogDbContext : DefaultSyslogDbContext
    {
        public const string GlobalConnectionStringsParameter = "ConnectionStrings:GlobalSyslogContext";
        public const string OsRelatedConnectionStringsParameter = "ConnectionStrings:OsRelatedSyslogContext";

        /// <summary>
        /// Static per class, so it is shared by every MsSqlSyslogDbContext instance but kept apart
        /// from the operational context's cache.
        /// </summary>
        private static string? configurationSettings;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                if (configurationSettings == null)
                {
                    var config = new ConfigurationBuilder()
                    .AddJsonFile("appsettings.json")
                    .Build();

                    byte[] data = Convert.FromBase64String(config[OsRelatedConnectionStringsParameter]!);

                    configurationSettings = config[GlobalConnectionStringsParameter] + ";" + Encoding.UTF8.GetString(data);
                }

                optionsBuilder.UseSqlServer(configurationSettings
                    , builder =>
                    {
                        // Makes SQL Server operations that fail with transient errors run again.
                        builder.EnableRetryOnFailure();
                    });
            }
        }

        /// <summary>
        /// {0} takes a table name; DBCC CHECKIDENT resets that table's identity counter.
        /// </summary>
        public override string ReseedIdentityRequestFormat => @"DBCC CHECKIDENT('""{0}""', RESEED, 1)";

    }
}
