/*
 * Configures the operational context for PostgreSQL through Npgsql. On first use it joins the
 * plain global connection string with a base64-encoded OS-related part and caches the result
 * statically.
 */
using Microsoft.EntityFrameworkCore;

using System.Text;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    public class PostgreSqlOperationalDbContext : DefaultOperationalDbContext
    {
        public const string GlobalConnectionStringsParameter = "ConnectionStrings:GlobalOperationalContext";
        public const string OsRelatedConnectionStringsParameter = "ConnectionStrings:OsRelatedOperationalContext";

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

                    // Decoded as UTF-8; a missing or non-base64 value throws here, inside
                    // OnConfiguring, before any query runs.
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
        /// Empty override: this method registers no DateTime kind conversions under PostgreSQL.
        /// </summary>
        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
        }

        /// <summary>
        /// {0} is a table name, and the sequence name assumes the table's Id column uses
        /// PostgreSQL's default &lt;table&gt;_Id_seq sequence. RESTART WITH 1 makes the next
        /// generated Id 1.
        /// </summary>
        public override string ReseedIdentityRequestFormat => @"ALTER SEQUENCE ""{0}_Id_seq"" RESTART WITH 1";
    }
}
