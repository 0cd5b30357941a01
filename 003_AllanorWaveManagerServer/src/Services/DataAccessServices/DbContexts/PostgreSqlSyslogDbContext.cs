/*
 * Configures the syslog context for PostgreSQL, differing from the operational PostgreSQL context
 * only in the syslog configuration keys it reads.
 */
using Microsoft.EntityFrameworkCore;

using System.Text;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    public class PostgreSqlSyslogDbContext : DefaultSyslogDbContext
    {
        public const string GlobalConnectionStringsParameter = "ConnectionStrings:GlobalSyslogContext";
        public const string OsRelatedConnectionStringsParameter = "ConnectionStrings:OsRelatedSyslogContext";

        /// <summary>
        /// Filled on the first OnConfiguring and reused afterwards, so edits to appsettings.json
        /// take effect only after a restart.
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

                optionsBuilder.UseNpgsql(configurationSettings
                    , builder =>
                    {
                        builder.EnableRetryOnFailure();
                    });
            }
        }

        /// <summary>
        /// Replaces DefaultSyslogDbContext's setup, so under PostgreSQL ProductionDateTime_Utc and
        /// ReceptionDateTime_Utc are not converted to DateTimeKind.Utc when read.
        /// </summary>
        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
        }

        /// <summary>
        /// Restarts the Id sequence of table {0} at 1, following PostgreSQL's default
        /// &lt;table&gt;_Id_seq naming.
        /// </summary>
        public override string ReseedIdentityRequestFormat => @"ALTER SEQUENCE ""{0}_Id_seq"" RESTART WITH 1";
    }
}
