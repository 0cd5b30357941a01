/*
 * Maps a set of log, record and archive entities to a SQLite file through Entity Framework Core.
 * The file name joins a base-class environment value with an identifier, which comes either from
 * the constructor argument or from LaunchSettingService.GetClientId, so each identifier gets its
 * own database file. The overridden model hooks store the roaming access point list as JSON, give
 * fixed names to lookup indexes and mark timestamps as UTC when they are read back. The other
 * overrides clear a table with raw SQL, import JSON files from a folder and report which
 * EDatabaseContext this context is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.RoamingDatas;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

public class DefaultBigDataDbContext : WmDbContext
{
    public DbSet<Wmlog> Wmlogs { get; set; }
    public DbSet<Syslog> Syslogs { get; set; }
    public DbSet<RoamingRecord> RoamingRecords { get; set; }
    public DbSet<WirelessInterfaceRecord> WirelessInterfaceRecords { get; set; }
    public DbSet<GnssRecord> GnssRecords { get; set; }
    public DbSet<CellularElementRecord> CellularElementRecords { get; set; }
    public DbSet<BandwidthRecord> BandwidthElementRecords { get; set; }
    public DbSet<LicenseLog> LicenseLogs { get; set; }
    public DbSet<BigDataArchive> BigDataArchives { get; set; }

    /// <summary>
    /// Forms part of the database file name in OnConfiguring, so contexts built with different
    /// identifiers open different files.
    /// </summary>
    protected string _databaseIdentifier = string.Empty;

    /// <summary>
    /// Without an argument, the identifier comes from LaunchSettingService.GetClientId.
    /// </summary>
    public DefaultBigDataDbContext()
    {
        _databaseIdentifier = LaunchSettingService.GetClientId();
    }

    /// <summary>
    /// Use this overload to open the file for a given identifier instead of the launch setting's
    /// client id.
    /// </summary>
    public DefaultBigDataDbContext(string databaseIdentifier)
    {
        _databaseIdentifier = databaseIdentifier;
    }


    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The database lives under the machine-wide application data folder, in
        // Allanor\WaveManagerAAS.
        var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Allanor", "WaveManagerAAS");
        // SQLite can create a missing database file but not missing folders. CreateDirectory does
        // nothing when the folder already exists, so it is safe to call every time the context is
        // configured.
        Directory.CreateDirectory(folderPath);
        // For example, an environment value of Prod and an identifier of abc give
        // Prod_abc_WaveManagerBigDataDB.db in that folder.
        var filePath = Path.Combine(folderPath, _databaseEnvironment + "_" + _databaseIdentifier + "_WaveManagerBigDataDB.db");
        optionsBuilder.UseSqlite($"Data Source={filePath};");
    }

    public override void SetIdentityMigrations(ModelBuilder modelBuilder)
    {
        // Hands identity migration setup to the base helper IgnoreIdentityMigrations.
        IgnoreIdentityMigrations(modelBuilder);
    }

    public override void SetModelRelations(ModelBuilder modelBuilder)
    {
        // Property names are matched without regard to case when the JSON is read, so stored text
        // with differently cased keys still binds to RoamingAccessPointData.
        var jsonSerializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // TopAccessPoints is stored as a single JSON text column. It is serialized on every write
        // and deserialized into a new list on every read, so changing this mapping changes how
        // existing rows are read.
        modelBuilder
        .Entity<RoamingRecord>()
        .Property(entity => entity.TopAccessPoints)
        .HasConversion(
            v => JsonSerializer.Serialize(v, jsonSerializerOptions),
            v => JsonSerializer.Deserialize<List<RoamingAccessPointData>>(v, jsonSerializerOptions)!
        );
    }

    public override void SetModelIndexes(ModelBuilder modelBuilder)
    {
        // This is a composite index ordered ProductItemType then ProductItemId. It serves filters
        // on ProductItemType alone or on both columns, but not on ProductItemId alone.
        modelBuilder.Entity<BandwidthRecord>().HasIndex(b => new { b.ProductItemType, b.ProductItemId }).HasDatabaseName("IDX_BANDWIDTHRECORD_PRODUCTITEMTYPE_PRODUCTITEMID");
        // Each index is given an explicit database name, so the name stays fixed whatever naming
        // convention the provider would otherwise produce.
        modelBuilder.Entity<WirelessInterfaceRecord>().HasIndex(w => w.WirelessInterfaceId).HasDatabaseName("IDX_WIRELESSINTERFACERECORD_WIRELESSINTERFACEID");
        modelBuilder.Entity<RoamingRecord>().HasIndex(w => w.WirelessInterfaceId).HasDatabaseName("IDX_ROAMINGRECORD_WIRELESSINTERFACEID");
        modelBuilder.Entity<CellularElementRecord>().HasIndex(c => c.CellularElementId).HasDatabaseName("IDX_CELLULARELEMENTRECORD_CELLULARELEMENTID");
        modelBuilder.Entity<GnssRecord>().HasIndex(g => g.ProductId).HasDatabaseName("IDX_GNSSRECORD_PRODUCTID");
        modelBuilder.Entity<Syslog>().HasIndex(w => w.ProductId).HasDatabaseName("IDX_SYSLOG_PRODUCTID");
        modelBuilder.Entity<Wmlog>().HasIndex(w => w.ProductId).HasDatabaseName("IDX_WMLOG_PRODUCTID");
    }

    /// <summary>
    /// Each conversion below writes the DateTime unchanged and only acts on read. A stored value is
    /// passed through GetKindSpecifiedDateTime with DateTimeKind.Utc, so values loaded from SQLite
    /// come back marked as UTC.
    /// </summary>
    public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
    {
        // Wmlog Default Settings
        modelBuilder.Entity<Wmlog>()
            .Property(wmlog => wmlog.CreationDateTime_Utc)
            .HasConversion(wmlog => wmlog, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // Syslog Default Settings
        modelBuilder.Entity<Syslog>()
            .Property(syslog => syslog.ProductionDateTime_Utc)
            .HasConversion(syslog => syslog, productionDateTime_Utc => productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        // Syslog has two timestamps, and each one needs its own conversion.
        modelBuilder.Entity<Syslog>()
            .Property(syslog => syslog.ReceptionDateTime_Utc)
            .HasConversion(syslog => syslog, receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // RoamingRecord Default Settings
        modelBuilder.Entity<RoamingRecord>()
            .Property(roamingRecord => roamingRecord.ReceptionDateTime_Utc)
            .HasConversion(roamingRecord => roamingRecord, receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<RoamingRecord>()
            .Property(roamingRecord => roamingRecord.ProductionDateTime_Utc)
            .HasConversion(roamingRecord => roamingRecord, productionDateTime_Utc => productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // WirelessInterfaceRecord Default Settings
        modelBuilder.Entity<WirelessInterfaceRecord>()
            .Property(wirelessInterfaceRecord => wirelessInterfaceRecord.ReceptionDateTime_Utc)
            .HasConversion(wirelessInterfaceRecord => wirelessInterfaceRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<WirelessInterfaceRecord>()
            .Property(wirelessInterfaceRecord => wirelessInterfaceRecord.ProductionDateTime_Utc)
            .HasConversion(wirelessInterfaceRecord => wirelessInterfaceRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // GNSS Record
        modelBuilder.Entity<GnssRecord>()
            .Property(gnssRecord => gnssRecord.ReceptionDateTime_Utc)
            .HasConversion(gnssRecord => gnssRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<GnssRecord>()
            .Property(gnssRecord => gnssRecord.ProductionDateTime_Utc)
            .HasConversion(gnssRecord => gnssRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // CellularElementRecord Default Settings
        modelBuilder.Entity<CellularElementRecord>()
            .Property(cellularElementRecord => cellularElementRecord.ReceptionDateTime_Utc)
            .HasConversion(cellularElementRecord => cellularElementRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<CellularElementRecord>()
            .Property(cellularElementRecord => cellularElementRecord.ProductionDateTime_Utc)
            .HasConversion(cellularElementRecord => cellularElementRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // BandwidthRecord Default Settings
        modelBuilder.Entity<BandwidthRecord>()
            .Property(bandwidthRecord => bandwidthRecord.ReceptionDateTime_Utc)
            .HasConversion(bandwidthRecord => bandwidthRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<BandwidthRecord>()
            .Property(bandwidthRecord => bandwidthRecord.ProductionDateTime_Utc)
            .HasConversion(bandwidthRecord => bandwidthRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // LicenseLog Default Settings
        modelBuilder.Entity<LicenseLog>()
            .Property(licenseLog => licenseLog.CreationDateTime_Utc)
            .HasConversion(licenseLog => licenseLog, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

        // BigDataArchive Default Settings
        modelBuilder.Entity<BigDataArchive>()
            .Property(a => a.CreationDateTime_Utc)
            .HasConversion(a => a, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        // The archive's range bounds get the same UTC treatment as its creation time, so
        // comparisons against other UTC values use matching kinds.
        modelBuilder.Entity<BigDataArchive>()
            .Property(a => a.FromDateTime_Utc)
            .HasConversion(a => a, fromDateTime_Utc => fromDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        modelBuilder.Entity<BigDataArchive>()
            .Property(a => a.ToDateTime_Utc)
            .HasConversion(a => a, toDateTime_Utc => toDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
    }

    public override string GetFormattedAverageTableRowSizeQuery(string tableName)
    {
        // Returns an empty string whatever tableName is given.
        return string.Empty;
    }

    public override void ResetTable(string tableName, bool isKeyAutoGenerated)
    {
        // The name is wrapped in double quotes, and any embedded double quote is doubled so it
        // stays part of the identifier. For example, Wm"log becomes "Wm""log". A null name is
        // treated as empty.
        var quotedTableName = "\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        // Deletes every row but keeps the table. isKeyAutoGenerated is not consulted here.
        Database.ExecuteSqlRaw("DELETE FROM " + quotedTableName);
    }


    public override void SetModelDefaultSeedAndIncrementValues(ModelBuilder modelBuilder)
    {
        // Delegates to the base overload and passes IBigDataModel as the type argument.
        SetModelDefaultSeedAndIncrementValues(modelBuilder, typeof(IBigDataModel));
    }


    public override void ImportJsonData(string jsonDataFolderPath)
    {
        // If the folder is missing, nothing is imported and no error is raised.
        if (Directory.Exists(jsonDataFolderPath))
        {
            // Imports run one entity type at a time in this order. Each result of
            // IWmModel.ImportJsonData<T> for the folder goes to the ImportJsonData overload.
            // LicenseLog and BigDataArchive are not part of this sequence.
            ImportJsonData(IWmModel.ImportJsonData<Wmlog>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<Syslog>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<RoamingRecord>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<WirelessInterfaceRecord>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<GnssRecord>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<CellularElementRecord>(jsonDataFolderPath));
            ImportJsonData(IWmModel.ImportJsonData<BandwidthRecord>(jsonDataFolderPath));
        }
    }

    public override EDatabaseContext GetRelatedDatabaseContext()
    {
        // Identifies this context as the big-data database among the EDatabaseContext values.
        return EDatabaseContext.BigDataDbContext;
    }
}
