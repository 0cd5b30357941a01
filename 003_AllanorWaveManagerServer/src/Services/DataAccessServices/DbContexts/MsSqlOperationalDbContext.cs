/*
 * Points the operational context at SQL Server when no options were passed in. The connection
 * string is built from appsettings.json on first use and cached in a static field that every later
 * instance reuses. The reseed format is run through DBCC CHECKIDENT.
 */
using Microsoft.EntityFrameworkCore;

using System.Text;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    public class MsSqlOperationalDbContext : DefaultOperationalDbContext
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

                    // A missing key reaches FromBase64String as null and throws, and malformed
                    // base64 throws FormatException. The decoded text follows a semicolon, so
                    // "Server=s" plus decoded "User Id=u" gives "Server=s;User Id=u".
                    byte[] data = Convert.FromBase64String(config[OsRelatedConnectionStringsParameter]!);

                    configurationSettings = config[GlobalConnectionStringsParameter] + ";" + Encoding.UTF8.GetString(data);
                }

                optionsBuilder.UseSqlServer(configurationSettings
                    , builder =>
                    {
                        builder.EnableRetryOnFailure();
                    });
            }
        }

        public override string ReseedIdentityRequestFormat => @"DBCC CHECKIDENT('""{0}""', RESEED, 1)";

    }
}
