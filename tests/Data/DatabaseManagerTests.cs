/*
 * Integration tests of DatabaseManager and OperationalRepository against a live PostgreSQL server
 * reached through the WMAAS_DATABASE_* environment variables. All tests share one client id, so
 * they run in a collection with parallelization disabled. Each test creates or updates the
 * client's databases itself, and one test drops them again. The tests cover creation with a
 * product and license round trip, replay of atomic operations after a serialization failure, and
 * removal checked directly in pg_database.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace Allanor.WaveManager.Tests.Data;

/// <summary>
/// Runs against the PostgreSQL cluster of `. .ci/services`; creates and drops whole databases, so
/// it runs alone.
/// </summary>
[CollectionDefinition(nameof(DatabaseCollection), DisableParallelization = true)]
public class DatabaseCollection
{
    /// <summary>
    /// The removal test counts databases whose name contains this id, so every database made for it
    /// must carry it.
    /// </summary>
    public const string CLIENT_ID = "P006TEST";

    /// <summary>
    /// The connection strings are filled only when every WMAAS_DATABASE_* variable is set.
    /// </summary>
    public static void SetCommandTimeoutIfUnset()
    {
        // The 60-second default applies only when the variable is missing or empty, so a value set
        // by the environment wins.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT")))
            Environment.SetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT", "60");
    }
}

[Collection(nameof(DatabaseCollection))]
public class DatabaseManagerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the timeout is checked before every test.
    /// </summary>
    public DatabaseManagerTests() => DatabaseCollection.SetCommandTimeoutIfUnset();

    [Fact]
    public void CreatedDatabasesAreOkAndStoreProducts()
    {
        var manager = new DatabaseManager(DatabaseCollection.CLIENT_ID);
        // Each test creates the databases itself, since test order is not fixed and the removal
        // test may already have dropped them.
        manager.CreateOrUpdateAllDatabases();
        Assert.True(manager.AreAllDatabasesOK());

        var repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = DatabaseCollection.CLIENT_ID });
        // The "N" format gives 32 hex digits without hyphens; the serial takes the first eight,
        // e.g. "SN-1a2b3c4d".
        var id = Guid.NewGuid().ToString("N");
        repository.Insert(new Product { Id = id, SerialNumber = "SN-" + id[..8], Model = "AP", ProductLicense = ProductLicense.GetDefaultValue(id) });

        // The license is loaded through Include, and the next assertion expects it to carry the
        // product's id, showing both rows were stored and linked.
        var stored = repository.IncludeGetById<Product>(id, q => q.Include(p => p.ProductLicense));
        Assert.Equal("SN-" + id[..8], stored.SerialNumber);
        Assert.Equal(id, stored.ProductLicense.Id);
    }

    [Fact]
    public async Task AtomicOperationsAreReplayedAfterATransientFailure()
    {
        new DatabaseManager(DatabaseCollection.CLIENT_ID).CreateOrUpdateAllDatabases();
        var repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = DatabaseCollection.CLIENT_ID });
        // The server reports a serialization failure, a transient error, on the first attempt only.
        const string FAIL = "DO $$ BEGIN RAISE EXCEPTION 'conflict' USING ERRCODE = 'serialization_failure'; END $$";
        string syncId = Guid.NewGuid().ToString("N"), asyncId = Guid.NewGuid().ToString("N");
        // These flags make each failing step raise only on its first run; if the operations are
        // replayed, the second pass skips it and the insert goes through.
        bool syncFailed = false, asyncFailed = false;

        // A true result together with both products being found shows the batch was retried after
        // the transient error rather than given up.
        Assert.True(repository.PerformAtomicOperations(
        [
            dbContext => { if (!syncFailed) { syncFailed = true; dbContext.Database.ExecuteSqlRaw(FAIL); } },
            dbContext => repository.PerformAtomicInsertionPart(dbContext, new Product { Id = syncId, SerialNumber = "SN-" + syncId[..8], Model = "AP" }),
        ]));
        Assert.True(await repository.PerformAtomicOperationsAsync(
        [
            async dbContext => { if (!asyncFailed) { asyncFailed = true; await dbContext.Database.ExecuteSqlRawAsync(FAIL); } },
            dbContext => repository.PerformAtomicInsertionPartAsync(dbContext, new Product { Id = asyncId, SerialNumber = "SN-" + asyncId[..8], Model = "AP" }),
        ]));
        Assert.NotNull(repository.GetById<Product>(syncId));
        Assert.NotNull(repository.GetById<Product>(asyncId));
    }

    [Fact]
    public void RemovedDatabasesAreGoneAndNotOk()
    {
        var manager = new DatabaseManager(DatabaseCollection.CLIENT_ID);
        manager.CreateOrUpdateAllDatabases();
        manager.RemoveAllDatabases();

        Assert.False(manager.AreAllDatabasesOK());
        // Connects to the postgres maintenance database, because the client's databases no longer
        // exist to connect to.
        using var connection = new NpgsqlConnection($"Host={Environment.GetEnvironmentVariable("WMAAS_DATABASE_HOST")};Port={Environment.GetEnvironmentVariable("WMAAS_DATABASE_PORT")};Username={Environment.GetEnvironmentVariable("WMAAS_DATABASE_USERNAME")};Password={Environment.GetEnvironmentVariable("WMAAS_DATABASE_PASSWORD")};Database=postgres");
        connection.Open();
        using var command = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname LIKE @name", connection);
        // The wildcards make LIKE match any database whose name contains the id; count(*) returns
        // bigint, hence the cast to long.
        command.Parameters.AddWithValue("name", "%" + DatabaseCollection.CLIENT_ID + "%");
        Assert.Equal(0L, (long)command.ExecuteScalar()!);
    }
}
