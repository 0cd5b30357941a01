/*
 * Configures the SQL Server variant of the big-data context. It picks a connection string from
 * launch settings using the environment and identifier values held by the base class, and turns on
 * retry for transient SQL Server failures. It also maps the UTC timestamp columns of the log and
 * record entities, all but the Wmlog one as datetime2. The remaining overrides use SQL Server
 * catalog views to report the database size, build an average-row-size query, and empty a table
 * with an optional identity reseed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Data.Common;
using System.Linq.Expressions;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Extensions;
using static Allanor.WaveManager.Shared.Extensions.DateTimeExtensions;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

//--------------------------------------------------------------------------
public class MsSqlBigDataDbContext : DefaultBigDataDbContext
{
    /// <summary>
    /// Configuration key for connection-string lookup; OnConfiguring passes it together with a name
    /// built from the environment and identifier.
    /// </summary>
    public const string CONNECTION_STRINGS_PARAMETER = "ConnectionStrings:BigDataContext";

    //--------------------------------------------------------------------------
    public MsSqlBigDataDbContext() : base() { }

    //--------------------------------------------------------------------------
    public MsSqlBigDataDbContext(string databaseIdentifier) : base(databaseIdentifier) { }

    /// <summary>
    /// EF Core calls this when the context is first used. Because EnableRetryOnFailure installs a
    /// retrying execution strategy, any transaction a caller opens by hand has to run inside
    /// Database.CreateExecutionStrategy().Execute, or EF Core throws.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The second argument is plain interpolation: an environment of Test and an identifier of
        // A give the name Test_A.
        string connectionString = LaunchSettingService
            .GetDatabaseConnectionStrings(CONNECTION_STRINGS_PARAMETER, $"{_databaseEnvironment}_{_databaseIdentifier}");

        optionsBuilder.UseSqlServer(connectionString, builder =>
        {
            // Enable retrying on transient failures for resilient operations
            builder.EnableRetryOnFailure();
        });
    }

    //--------------------------------------------------------------------------
    public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
    {
        // To avoid Npgsql.PostgresException : Cannot write DateTime with Kind=Unspecified to PostgreSQL type 'timestamp with time zone', only UTC is supported. Note that it's not possible to mix DateTimes with different Kinds in an array/range.

        modelBuilder.Entity<Wmlog>().Property(wmlog => wmlog.CreationDateTime_Utc)
            .HasConversion(
                wmlog => wmlog,
                creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            );

        // Sql server datetime for a syslog is set as datetime2 because other datetime have a max range of 1 seconde ! Which is not sufficient.
        // Datetime mapping is Datetime
        modelBuilder.Entity<Syslog>().Property(syslog => syslog.ProductionDateTime_Utc)
            .HasConversion(
                syslog => syslog,
                productionDateTime_Utc => productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");
        // Each mapping in this method follows one pattern. The write side returns the value
        // unchanged, and the read side passes the stored value through GetKindSpecifiedDateTime
        // with DateTimeKind.Utc, because a datetime2 column keeps no DateTime kind. A new UTC
        // timestamp property needs the same pair to behave like its neighbours.
        modelBuilder.Entity<Syslog>().Property(syslog => syslog.ReceptionDateTime_Utc)
            .HasConversion(
                syslog => syslog,
                receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        // Roaming, wireless interface, GNSS, cellular element and bandwidth records each get both
        // their reception and production timestamps mapped the same way.
        modelBuilder.Entity<RoamingRecord>().Property(roamingRecord => roamingRecord.ReceptionDateTime_Utc)
            .HasConversion(
                roamingRecord => roamingRecord,
                receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");
        modelBuilder.Entity<RoamingRecord>().Property(roamingRecord => roamingRecord.ProductionDateTime_Utc)
            .HasConversion(
                roamingRecord => roamingRecord,
                productionDateTime_Utc => productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<WirelessInterfaceRecord>().Property(wirelessInterfaceRecord => wirelessInterfaceRecord.ReceptionDateTime_Utc)
            .HasConversion(
                wirelessInterfaceRecord => wirelessInterfaceRecord,
                receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<WirelessInterfaceRecord>().Property(wirelessInterfaceRecord => wirelessInterfaceRecord.ProductionDateTime_Utc)
            .HasConversion(
                wirelessInterfaceRecord => wirelessInterfaceRecord,
                productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<GnssRecord>().Property(gnssRecord => gnssRecord.ReceptionDateTime_Utc)
            .HasConversion(
                gnssRecord => gnssRecord,
                receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<GnssRecord>().Property(gnssRecord => gnssRecord.ProductionDateTime_Utc)
            .HasConversion(
                gnssRecord => gnssRecord,
                productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");


        modelBuilder.Entity<CellularElementRecord>().Property(cellularElementRecord => cellularElementRecord.ReceptionDateTime_Utc)
            .HasConversion(
                cellularElementRecord => cellularElementRecord,
                receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<CellularElementRecord>().Property(cellularElementRecord => cellularElementRecord.ProductionDateTime_Utc)
            .HasConversion(
                cellularElementRecord => cellularElementRecord,
                productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");


        modelBuilder.Entity<BandwidthRecord>().Property(bandwidthRecord => bandwidthRecord.ReceptionDateTime_Utc)
            .HasConversion(
                bandwidthRecord => bandwidthRecord,
                receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<BandwidthRecord>().Property(bandwidthRecord => bandwidthRecord.ProductionDateTime_Utc)
            .HasConversion(
                bandwidthRecord => bandwidthRecord,
                productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        // Unlike the Wmlog mapping at the top of the method, the license log creation time gets an
        // explicit datetime2 column type.
        modelBuilder.Entity<LicenseLog>().Property(licenseLog => licenseLog.CreationDateTime_Utc)
            .HasConversion(
                licenseLog => licenseLog,
                creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        // The archive's creation time and its From and To bounds are mapped identically, so all
        // three share one column type and one read-side kind.
        modelBuilder.Entity<BigDataArchive>().Property(a => a.CreationDateTime_Utc)
            .HasConversion(
                a => a,
                creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");

        modelBuilder.Entity<BigDataArchive>().Property(a => a.FromDateTime_Utc)
            .HasConversion(
                a => a,
                fromDateTime_Utc => fromDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");
        modelBuilder.Entity<BigDataArchive>().Property(a => a.ToDateTime_Utc)
            .HasConversion(
                a => a,
                toDateTime_Utc => toDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
            ).HasColumnType("datetime2");
    }

    /// <summary>
    /// sys.master_files reports each file of the current database (DB_ID()) in 8 KB pages, so
    /// SUM(size * 8) is in kilobytes. For example, 1,280 pages give 10,240 KB, which the division
    /// below turns into 10.0 MB. The sum covers every file row listed for the database, log files
    /// included.
    /// </summary>
    public override double GetDatabaseSize_Mb()
    {
        try
        {
            // The command is created on the context's own connection, which is why that connection
            // is opened explicitly before ExecuteScalar.
            using (DbCommand command = Database.GetDbConnection().CreateCommand())
            {
                // Set the command text to execute the full query
                command.CommandText = "SELECT SUM(size * 8) FROM sys.master_files WHERE database_id = DB_ID()";

                // Open the connection
                Database.OpenConnection();

                // Execute the query and get the result
                var sizeInKb = long.Parse(command.ExecuteScalar()?.ToString());

                // Convert the size from KB to MB
                return sizeInKb / 1024d;
            }
        }
        catch (Exception e)
        {
            // Any failure, including a null or non-numeric scalar that long.Parse rejects, is
            // written to the console instead of being thrown, and the method then falls through to
            // return 0.
            Console.WriteLine($"Error during getting databse size error: {e.Message} inner error : {e.InnerException?.Message}");
        }
        finally
        {
            // Runs on both the success and failure paths, after the return value has been
            // computed, so the connection opened above is released either way.
            Database.CloseConnection();
        }
        // Reached only when the try block threw, so callers cannot tell a failed query from an
        // empty database.
        return 0;
    }

    /// <summary>
    /// Returns SQL text without running it. In DETAILED mode the function reports a row for every
    /// level of every index, and AVG averages those per-level figures.
    /// </summary>
    public override string GetFormattedAverageTableRowSizeQuery(string tableName)
    {
        // Doubling single quotes keeps the name inside the T-SQL string literal passed to
        // OBJECT_ID; a name such as A'B becomes 'A''B'.
        var escapedTableName = tableName?.Replace("'", "''");
        var formatedTableName = $"'{escapedTableName}'";
        return $"SELECT AVG(avg_record_size_in_bytes) FROM sys.dm_db_index_physical_stats(DB_ID(), OBJECT_ID({formatedTableName}), NULL, NULL, 'DETAILED');";
    }

    public override void ResetTable(string tableName, bool isKeyAutoGenerated)
    {
        // The name is used as a double-quoted identifier, so each embedded double quote is doubled
        // to stay part of the name.
        var escapedTableName = tableName?.Replace("\"", "\"\"");
        // DELETE removes every row through the normal logged path and leaves the identity counter
        // as it was, which is why the reseed is a separate step.
        Database.ExecuteSqlRaw($"DELETE FROM  \"{escapedTableName}\"");
        if (isKeyAutoGenerated)
        {
            // DBCC CHECKIDENT takes the table as a string literal, so the already quoted
            // identifier is wrapped in single quotes with its own single quotes doubled. The
            // identity counter is then reseeded with the value 1.
            var literalTableName = escapedTableName?.Replace("'", "''");
            Database.ExecuteSqlRaw($"DBCC CHECKIDENT('\"{literalTableName}\"', RESEED, {1.ToString()})");
        }
    }
}
