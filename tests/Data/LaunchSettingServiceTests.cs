/*
 * Checks that the user database connection string starts with the host and port from the database
 * environment variables, and names the database after the given client with a _User suffix.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Xunit;

namespace Allanor.WaveManager.Tests.Data;

[Collection(nameof(DatabaseCollection))]
public class LaunchSettingServiceTests
{
    /// <summary>
    /// xUnit builds an instance per test, so the timeout is ensured before each one.
    /// </summary>
    public LaunchSettingServiceTests() => DatabaseCollection.SetCommandTimeoutIfUnset();

    [Fact]
    public void ConnectionStringIsFilledFromTheDatabaseVariables()
    {
        string connectionString = LaunchSettingService.GetDatabaseConnectionStrings(PostgreSqlUserDbContext.CONNECTION_STRINGS_PARAMETER, "Local_ALLANOR");

        Assert.StartsWith($"Host={Environment.GetEnvironmentVariable("WMAAS_DATABASE_HOST")};Port={Environment.GetEnvironmentVariable("WMAAS_DATABASE_PORT")};", connectionString);
        Assert.Contains("Database=Local_ALLANOR_User;", connectionString);
    }
}
