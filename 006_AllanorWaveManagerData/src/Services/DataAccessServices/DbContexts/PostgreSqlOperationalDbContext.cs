/*
 * Configures Entity Framework Core for the operational database on PostgreSQL and supplies the
 * PostgreSQL-specific pieces that the base operational context asks for. OnConfiguring picks a
 * connection string by environment and database identifier and turns on Npgsql's transient-failure
 * retries. SetModelRelations declares the foreign keys, a one-owner check constraint and the
 * delete behaviours, then maps each complex property to a JSON text column through
 * System.Text.Json converters that share one options instance. The remaining overrides build or
 * run raw PostgreSQL SQL: database size, average row size, and truncating a table with its
 * identity sequence reset.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.CustomizableData;
using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.Data.Models.Licenses;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

/// <summary>
/// PostgreSQL database context for operational data.
/// </summary>
/// <remarks>
/// <inheritdoc/>
/// Needs to be public to be used for creating database migrations.
/// This class is not intended to be used directly in the application code.
/// </remarks>
public class PostgreSqlOperationalDbContext : DefaultOperationalDbContext
{
    /// <summary>
    /// Connection string json parameter to fetch in the json configuration file.
    /// </summary>
    public const string CONNECTION_STRINGS_PARAMETER = "ConnectionStrings:OperationalContext";

    /// <summary>
    /// To create database migrations, default constructor is called by Entity framework migrator.
    /// </summary>
    public PostgreSqlOperationalDbContext()
    {
        // Do nothing.
    }

    /// <param name="databaseIdentifier">Database identifier for migrations purposes</param>
    public PostgreSqlOperationalDbContext(string databaseIdentifier) : base(databaseIdentifier)
    {
    }

    /// <inheritdoc/>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The lookup key joins two fields inherited from the base context with an underscore, so
        // environment "Prod" and identifier "Main" ask for the "Prod_Main" entry under the
        // OperationalContext section.
        var connectionString = LaunchSettingService.GetDatabaseConnectionStrings(CONNECTION_STRINGS_PARAMETER, _databaseEnvironment + "_" + _databaseIdentifier);
        optionsBuilder.UseNpgsql(connectionString, builder =>
        {
            // With a retrying execution strategy, EF Core requires any transaction the application
            // opens itself to run inside Database.CreateExecutionStrategy().Execute, so the whole
            // unit can be replayed after a transient failure.
            builder.EnableRetryOnFailure();
        });
    }

    /// <summary>
    /// Relationships are declared first with nullable foreign keys; the Delete Behavior region
    /// below names the same navigations again, which EF Core merges into those relationships
    /// instead of creating new ones, so foreign key and delete rule must be changed together.
    /// </summary>
    public override void SetModelRelations(ModelBuilder modelBuilder)
    {
        // IsRequired(false) makes the foreign key column nullable, so an alarm setting may target
        // a product, a group or neither at the database level.
        modelBuilder.Entity<AlarmSetting>().HasOne<Product>(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);
        modelBuilder.Entity<AlarmSetting>().HasOne<Group>(o => o.Group).WithMany().HasForeignKey(o => o.GroupId).IsRequired(false);
        modelBuilder.Entity<ReferenceConfiguration>().HasOne<Product>(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);
        modelBuilder.Entity<Notification>().HasOne<Product>(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);
        // Group points to itself through Parent, forming a tree; see the SetNull rule below for
        // what happens to children when a parent goes.
        modelBuilder.Entity<Group>().HasOne<Group>(o => o.Parent).WithMany().HasForeignKey(o => o.ParentId).IsRequired(false);
        modelBuilder.Entity<Group>().HasOne<Firmware>(o => o.Firmware).WithMany().HasForeignKey(o => o.FirmwareId).IsRequired(false);
        modelBuilder.Entity<Group>().HasOne<ReferenceConfigurationTemplate>(o => o.ReferenceConfigurationTemplate).WithMany().HasForeignKey(o => o.ReferenceConfigurationTemplateId).IsRequired(false);
        // An update may depend on another update through RequiredUpdate; this is a self-reference
        // on the same table.
        modelBuilder.Entity<Update>().HasOne<Update>(o => o.RequiredUpdate).WithMany().HasForeignKey(o => o.RequiredUpdateId).IsRequired(false);
        modelBuilder.Entity<Update>().HasOne<GroupAssignment>(o => o.GroupAssignment).WithMany().HasForeignKey(o => o.GroupAssignmentId).IsRequired(false);

        // One-to-one relationship between Product and ProductLicense (both share the same Id)
        modelBuilder.Entity<Product>().HasOne(p => p.ProductLicense).WithOne().HasForeignKey<ProductLicense>(pl => pl.Id).IsRequired().OnDelete(DeleteBehavior.Cascade);
        // A GroupAssignment hangs off either a Product or a PendingProduct through two separate
        // nullable keys, and deleting whichever owner it has removes the assignment too.
        modelBuilder.Entity<Product>().HasOne(p => p.GroupAssignment).WithOne().HasForeignKey<GroupAssignment>(ga => ga.ProductId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<PendingProduct>().HasOne(pp => pp.GroupAssignment).WithOne().HasForeignKey<GroupAssignment>(ga => ga.PendingProductId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);

        // The check enforces exactly one owner: ProductId 5 with PendingProductId null passes,
        // while both null or both set (5 and 7) are rejected. Column names are double-quoted
        // because PostgreSQL folds unquoted identifiers to lower case and the mapped columns keep
        // their PascalCase names.
        modelBuilder.Entity<GroupAssignment>().ToTable(tb => tb.HasCheckConstraint("CK_GroupAssignment_OnlyOneTarget", "(\"ProductId\" IS NOT NULL AND \"PendingProductId\" IS NULL) OR (\"ProductId\" IS NULL AND \"PendingProductId\" IS NOT NULL)"));

        #region Delete Behavior

        // Deleting a parent group sets ParentId to null on its direct children, so they become
        // top-level groups instead of being deleted.
        modelBuilder.Entity<Group>().HasOne<Group>(p => p.Parent).WithMany().OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<AlarmSetting>().HasOne<Group>(p => p.Group).WithMany().OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<GroupAssignment>().HasOne<Group>(p => p.Group).WithMany().OnDelete(DeleteBehavior.Cascade);
        // Deleting a product removes its alarm settings; together with the Notification rules
        // below, notifications are reached both directly and through alarm settings, a multiple
        // cascade path PostgreSQL accepts.
        modelBuilder.Entity<AlarmSetting>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<Notification>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<Element>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<WirelessInterface>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<NetworkInterface>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
        // Reference configurations outlive their product: the delete clears ProductId and keeps
        // the row.
        modelBuilder.Entity<ReferenceConfiguration>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<Update>().HasOne<Product>(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);

        // Deleting a wireless element removes its wireless interfaces, just as deleting their
        // product does.
        modelBuilder.Entity<WirelessInterface>().HasOne<WirelessElement>(p => p.WirelessElement).WithMany().OnDelete(DeleteBehavior.Cascade);
        modelBuilder.Entity<Notification>().HasOne<AlarmSetting>(p => p.AlarmSetting).WithMany().OnDelete(DeleteBehavior.Cascade);

        // Restrict blocks deleting a template or firmware that any group still references; the
        // delete fails until those groups point elsewhere or are removed.
        modelBuilder.Entity<Group>().HasOne<ReferenceConfigurationTemplate>(p => p.ReferenceConfigurationTemplate).WithMany().OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Group>().HasOne<Firmware>(p => p.Firmware).WithMany().OnDelete(DeleteBehavior.Restrict);
        // Removing an update that others require clears their RequiredUpdateId, so dependent
        // updates stay but lose the prerequisite.
        modelBuilder.Entity<Update>().HasOne<Update>(u => u.RequiredUpdate).WithMany().OnDelete(DeleteBehavior.SetNull);

        // Deleting a group assignment deletes its updates, and deleting a group cascades to its
        // assignments, so removing a group clears its pending updates as well.
        modelBuilder.Entity<Update>().HasOne<GroupAssignment>(u => u.GroupAssignment).WithMany().OnDelete(DeleteBehavior.Cascade);
        #endregion

        #region Model Conversion

        // PropertyNameCaseInsensitive only affects reading; writing uses the default property
        // names, so stored JSON matches the C# names and reading also tolerates other casing.
        JsonSerializerOptions caseInsensitiveDeserializerOptions = caseInsensitiveDeserializerOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        #region Products
        // Each conversion stores the value as JSON text and rebuilds it on read. No value comparer
        // is configured, so to make sure a change is saved, assign a new value rather than editing
        // a list or object in place.
        modelBuilder.Entity<Product>()
            .Property(entity => entity.NTPServerNames)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<string>>(v, caseInsensitiveDeserializerOptions)!);

        // The product's current status is stored as a whole JSON document; all fields of
        // ProductStatus travel together in one column.
        modelBuilder.Entity<Product>()
            .Property(entity => entity.CurrentStatus)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<ProductStatus>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<Product>()
            .Property(entity => entity.RoamingCollectionOptions)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<RoamingCollectionOptions>(v, caseInsensitiveDeserializerOptions)!);

        modelBuilder.Entity<Product>()
            .Property(entity => entity.SyslogCollectionOptions)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<SyslogCollectionOptions>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Elements
        // Element and WirelessInterface both carry a BandwidthItemStatus, each converted
        // separately in its own column.
        modelBuilder.Entity<Element>()
            .Property(entity => entity.CurrentBandwidthStatus)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<BandwidthItemStatus>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<CellularElement>()
            .Property(entity => entity.CurrentStatus)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<CellularElementStatus>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Interfaces
        modelBuilder.Entity<WirelessInterface>()
            .Property(entity => entity.CurrentStatus)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<WirelessInterfaceStatus>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<WirelessInterface>()
          .Property(entity => entity.CurrentBandwidthStatus)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<BandwidthItemStatus>(v, caseInsensitiveDeserializerOptions)!);
        // The whole list of mesh link statuses is one JSON array in a single column, so adding or
        // removing a link rewrites the entire value.
        modelBuilder.Entity<WirelessInterface>()
          .Property(entity => entity.CurrentMeshLinkStatuses)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<MeshLinkStatus>>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<NetworkInterface>()
          .Property(entity => entity.CurrentStatus)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<NetworkInterfaceStatus>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<NetworkInterface>()
            .Property(entity => entity.AssociatedInterfaceNames)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<string>>(v, caseInsensitiveDeserializerOptions)!);

        #endregion

        #region Connected mobiles
        // Associated clients keep their current status as JSON like the other status-carrying
        // entities.
        modelBuilder.Entity<AssociatedClient>()
            .Property(entity => entity.CurrentStatus)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<AssociatedClientStatus>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Updates

        #region GroupAssignments
        // Customization data of a group assignment is serialized whole into one column.
        modelBuilder.Entity<GroupAssignment>()
          .Property(entity => entity.CustomizationData)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<CustomizationUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Reference configuration template
        // Unlike the other converters, this one handles absence: the writer substitutes an empty
        // list for null, and the reader returns an empty list for an empty string rather than
        // calling the deserializer, which would throw on empty input; "[3,7]" reads back as the
        // codes 3 and 7.
        modelBuilder.Entity<ReferenceConfiguration>()
            .Property(entity => entity.CompatibleProductCodes)
            .HasConversion(v => JsonSerializer.Serialize(v ?? new List<int>(), caseInsensitiveDeserializerOptions), v => string.IsNullOrEmpty(v) ? new List<int>() : JsonSerializer.Deserialize<List<int>>(v, caseInsensitiveDeserializerOptions)!);

        // The template's customizable data is stored as one JSON document.
        modelBuilder.Entity<ReferenceConfigurationTemplate>()
          .Property(entity => entity.CustomizableData)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<CustomizableProductData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Wireless element Updates
        // Filter lists are generic over a key enum specific to each update type. System.Text.Json
        // writes enums as numbers unless a string converter is set, so reordering or renumbering
        // these enum members changes the meaning of stored rows.
        modelBuilder.Entity<WirelessElementUpdate>()
          .Property(entity => entity.Filters)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateWirelessElementFilterKey>>>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Wireless interface updates
        modelBuilder.Entity<WirelessInterfaceUpdate>()
          .Property(entity => entity.Filters)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>>>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Network interface updates
        modelBuilder.Entity<NetworkInterfaceUpdate>()
          .Property(entity => entity.Filters)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>>>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Configuration file updates
        // From here each update type maps its Data property to its own data class; a new update
        // type with a Data property needs a matching conversion here or EF Core cannot map it.
        modelBuilder.Entity<ConfigurationFileUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<ConfigurationFileUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Firmware updates
        modelBuilder.Entity<FirmwareUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<FirmwareUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Wireless updates
        // WirelessElementUpdate already has Filters converted above; Data is a second JSON column
        // on the same entity.
        modelBuilder.Entity<WirelessElementUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<WirelessElementUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        modelBuilder.Entity<WirelessInterfaceUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<WirelessInterfaceUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Network updates
        modelBuilder.Entity<NetworkInterfaceUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<NetworkInterfaceUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Web server update
        modelBuilder.Entity<WebServerUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<WebServerUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Status setting update
        modelBuilder.Entity<StatusSettingUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<StatusSettingUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region System update
        modelBuilder.Entity<SystemUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<SystemUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region High volume update
        // Also under the update types, high volume collection update data is stored as JSON.
        modelBuilder.Entity<HighVolumeDataCollectionUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<HighVolumeDataCollectionUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region Configuration template update
        modelBuilder.Entity<ConfigurationTemplateUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<ConfigurationTemplateUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #region ResetToFactory update
        // Reset-to-factory data follows the same one-JSON-column pattern as the other update
        // types.
        modelBuilder.Entity<ResetToFactoryUpdate>()
          .Property(entity => entity.Data)
          .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<ResetToFactoryUpdateData>(v, caseInsensitiveDeserializerOptions)!);
        #endregion

        #endregion

        #region License Requests

        // This reader drops the null-forgiving operator on the result, so PendingLicenseRequest
        // may come back null; the v! only quiets the compiler about the input string.
        modelBuilder.Entity<ProductLicense>()
            .Property(entity => entity.PendingLicenseRequest)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<LicenseRequest>(v!, caseInsensitiveDeserializerOptions));

        // Pending products carry the same kind of pending license request, converted the same way.
        modelBuilder.Entity<PendingProduct>()
            .Property(entity => entity.PendingLicenseRequest)
            .HasConversion(v => JsonSerializer.Serialize(v, caseInsensitiveDeserializerOptions), v => JsonSerializer.Deserialize<LicenseRequest>(v!, caseInsensitiveDeserializerOptions));
        #endregion

        #endregion
    }

    /// <summary>
    /// Empty override: no DateTimeKind conversion is registered for this provider.
    /// </summary>
    public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
    {
        // For PostgreSQL, we always have dates stored in UTC
    }

    /// <summary>
    /// Reports the current database size in megabytes. A 52,428,800-byte database gives 52,428,800
    /// / 1024 / 1024 = 50.0. Any exception or an empty result yields 0, so callers cannot tell a
    /// failure from an empty size.
    /// </summary>
    public override double GetDatabaseSize_Mb()
    {
        try
        {
            // The name comes from the open connection's configured database, so the query measures
            // the database this context is connected to.
            string dbName = (Database.GetDbConnection()).Database;
            string query = "SELECT pg_database_size(@dbName) AS size";

            using (var command = Database.GetDbConnection().CreateCommand())
            {
                command.CommandText = query;
                // The name is bound as a command parameter rather than spliced into the SQL text.
                var dbNameParameter = command.CreateParameter();
                dbNameParameter.ParameterName = "dbName";
                dbNameParameter.Value = dbName;
                command.Parameters.Add(dbNameParameter);
                // The raw ADO.NET command needs an open connection; opening through Database lets
                // EF Core track it, and the finally block closes it on every path, including the
                // early return with the result.
                Database.OpenConnection();
                using (var result = command.ExecuteReader())
                {
                    if (result.Read())
                    {
                        // pg_database_size returns a bigint byte count, converted to double before
                        // dividing so the megabytes keep their fraction.
                        var sizeInBytes = Convert.ToDouble(result["size"]);
                        return sizeInBytes / 1024 / 1024;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is written to the console and swallowed; execution falls through to return
            // 0.
            Console.WriteLine("Error during getting databse size error: " + ex.Message + " inner error : " + ex.InnerException?.Message);
        }
        finally
        {
            Database.CloseConnection();
        }

        // In case of error
        return 0;
    }

    /// <summary>
    /// Builds the SQL text without running it. pg_column_size(t.*) measures each whole row as
    /// stored, and AVG over them gives average bytes per row; on an empty table AVG returns NULL.
    /// </summary>
    public override string GetFormattedAverageTableRowSizeQuery(string tableName)
    {
        // Quoting keeps the table name's case, so "Products" is not folded to products.
        var formattedTableName = QuoteIdentifier(tableName);
        return $@"SELECT AVG(pg_column_size(t.*)) FROM {formattedTableName} AS t";
    }

    public override void ResetTable(string tableName, bool isKeyAutoGenerated)
    {
        // CASCADE also empties every table with a foreign key to this one, so resetting a table
        // referenced by others clears those tables too.
        Database.ExecuteSqlRaw($"TRUNCATE TABLE  {QuoteIdentifier(tableName)} CASCADE");

        // Only tables whose key is generated from a sequence get the restart; otherwise the next
        // inserted Id would continue after the old maximum.
        if (isKeyAutoGenerated)
        {
            // PostgreSQL names the sequence of an Id column on table T as T_Id_seq, so "Products"
            // restarts "Products_Id_seq". The {1} just places the literal 1 in the SQL, so the
            // next generated Id is 1.
            Database.ExecuteSqlRaw($"ALTER SEQUENCE {QuoteIdentifier(tableName + "_Id_seq")} RESTART WITH {1}");
        }
    }

    /// <summary>
    /// Wraps a name in double quotes and doubles any quote inside it, so My"Table becomes
    /// "My""Table" and is read as one identifier; a null name gives a pair of empty quotes, which
    /// PostgreSQL rejects.
    /// </summary>
    private static string QuoteIdentifier(string? name)
    {
        return "\"" + name?.Replace("\"", "\"\"") + "\"";
    }
}
