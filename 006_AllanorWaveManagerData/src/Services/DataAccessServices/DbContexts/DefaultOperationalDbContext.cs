/*
 * Maps one client's or one root group's operational data to its own SQLite file through Entity
 * Framework Core, and fills in the model-building hooks that WmDbContext declares. The identifier
 * chosen at construction is stored in _databaseIdentifier and read later by OnConfiguring, so each
 * instance is bound to one database file. SetModelRelations declares foreign keys, delete rules, a
 * check constraint and JSON text conversions for complex properties. SetModelDefaultDateTimeKinds
 * tags DateTime values read back from the database as UTC. ImportJsonData loads rows from a folder
 * in dependency order, and the remaining overrides answer base-class queries with SQLite-specific
 * or empty results.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System.Text.Json;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.Data.Models.Licenses;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts
{
    /// <summary>
    /// Some entity types configured further down, such as CellularElement, WirelessElementUpdate
    /// and the other Update types with a Data property, have no DbSet here. They enter the model
    /// through the modelBuilder.Entity&lt;T&gt;() calls in the configuration methods.
    /// </summary>
    public class DefaultOperationalDbContext : WmDbContext
    {
        /// <summary>
        /// Groups reference their own table through ParentId, so the whole group tree lives in this
        /// one table.
        /// </summary>
        public DbSet<Group> Groups { get; set; }
        /// <summary>
        /// Each assignment belongs to either a Product or a PendingProduct, never both and never
        /// neither. The check constraint declared in SetModelRelations enforces this in the schema.
        /// </summary>
        public DbSet<GroupAssignment> GroupAssignments { get; set; }
        public DbSet<AlarmSetting> AlarmSettings { get; set; }
        public DbSet<ClientSetting> ClientSettings { get; set; }
        public DbSet<CollectSetting> CollectSettings { get; set; }
        public DbSet<DiscoverySetting> DiscoverySettings { get; set; }
        public DbSet<CommandSetting> CommandSettings { get; set; }
        public DbSet<NotificationSetting> NotificationSettings { get; set; }
        public DbSet<DashboardSetting> DashboardSettings { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<PendingProduct> PendingProducts { get; set; }
        public DbSet<Element> Elements { get; set; }
        public DbSet<WirelessInterface> WirelessInterfaces { get; set; }
        public DbSet<NetworkInterface> NetworkInterfaces { get; set; }
        public DbSet<AssociatedClient> AssociatedClients { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<ReferenceConfiguration> ReferenceConfigurations { get; set; }
        public DbSet<MapView> MapViews { get; set; }
        public DbSet<Update> Updates { get; set; }
        public DbSet<LicenseStatus> LicenseStatuses { get; set; }
        public DbSet<ActivatedLicense> ActivatedLicenses { get; set; }
        /// <summary>
        /// ProductLicense rows share their key with Product: a license's Id is also its foreign key
        /// to the owning product.
        /// </summary>
        public DbSet<ProductLicense> ProductLicenses { get; set; }
        public DbSet<Firmware> Firmwares { get; set; }
        public DbSet<TemporaryFile> TemporaryFiles { get; set; }

        /// <summary>
        /// Read only in OnConfiguring, which EF Core runs once, on the context's first use.
        /// Assigning a new value after the context has been used does not switch it to another
        /// file.
        /// </summary>
        protected string _databaseIdentifier = string.Empty;

        /// <summary>
        /// The identifier comes from a static call made at construction time. The client id in
        /// effect when the context is created therefore picks the file for the whole life of the
        /// instance.
        /// </summary>
        public DefaultOperationalDbContext()
            : base()
        {
            // Since we don't have access to the DependencyInjection to get the LaunchSettingService singleton instance, we need to get the valid ClientId this way.
            _databaseIdentifier = Services.LaunchSettingServices.LaunchSettingService.GetClientId();
        }

        /// <summary>
        /// Lets a caller target a different database file. For example, identifier "G7" gives a
        /// file name containing "_G7_". A null argument concatenates the same way an empty string
        /// does.
        /// </summary>
        public DefaultOperationalDbContext(string databaseIdentifier)
            : base()
        {
            // DatabaseIdentifier may be the ClientId or the RootGroupName
            _databaseIdentifier = databaseIdentifier;
        }

        /// <summary>
        /// The connection string is rebuilt per instance from _databaseEnvironment and this
        /// instance's identifier. UseSqlite is applied unconditionally, without checking whether
        /// options were already configured.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // CommonApplicationData is a machine-wide folder rather than a per-user one, so every
            // user of the machine resolves to the same database files.
            var appDataFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Allanor", "WaveManagerAAS");
            // SQLite creates a missing database file when it opens a connection, but it does not
            // create missing parent folders, so the folder has to exist first. CreateDirectory
            // does nothing when the folder is already there.
            Directory.CreateDirectory(appDataFilePath);

            // Example: with environment "Dev" and identifier "C1", the file is
            // Dev_C1_WaveManagerOperationalDB.db under
            // CommonApplicationData/Allanor/WaveManagerAAS. An empty identifier still yields a
            // file, named with a blank segment.
            var databaseFilePath = Path.Combine(appDataFilePath, _databaseEnvironment + "_" + _databaseIdentifier + "_WaveManagerOperationalDB.db");
            // The file path is inserted into the connection string exactly as built above.
            optionsBuilder.UseSqlite($"Data Source={databaseFilePath};");
        }

        /// <summary>
        /// This hook is answered by the base helper IgnoreIdentityMigrations; no identity
        /// configuration is declared in this context.
        /// </summary>
        public override void SetIdentityMigrations(ModelBuilder modelBuilder)
        {
            IgnoreIdentityMigrations(modelBuilder);
        }

        /// <summary>
        /// Runs during model building. Relationships are first declared with their foreign keys,
        /// then revisited to set delete rules, and last the JSON column conversions are registered.
        /// Calling HasOne again on the same navigation refines the existing relationship rather
        /// than adding a second one, so a foreign key and its delete rule combine even though they
        /// are set in separate statements.
        /// </summary>
        public override void SetModelRelations(ModelBuilder modelBuilder)
        {
            // IsRequired(false) makes these foreign key columns nullable. An alarm setting may
            // point at a product, a group, both, or neither.
            modelBuilder.Entity<AlarmSetting>().HasOne(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);
            modelBuilder.Entity<AlarmSetting>().HasOne(o => o.Group).WithMany().HasForeignKey(o => o.GroupId).IsRequired(false);

            modelBuilder.Entity<ReferenceConfiguration>().HasOne(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);

            modelBuilder.Entity<Notification>().HasOne(o => o.Product).WithMany().HasForeignKey(o => o.ProductId).IsRequired(false);

            // Self-reference: ParentId points to another row of the same table, and a null
            // ParentId marks a top-level group.
            modelBuilder.Entity<Group>().HasOne(o => o.Parent).WithMany().HasForeignKey(o => o.ParentId).IsRequired(false);
            modelBuilder.Entity<Group>().HasOne(o => o.Firmware).WithMany().HasForeignKey(o => o.FirmwareId).IsRequired(false);
            modelBuilder.Entity<Group>().HasOne(o => o.ReferenceConfigurationTemplate).WithMany().HasForeignKey(o => o.ReferenceConfigurationTemplateId).IsRequired(false);

            modelBuilder.Entity<Update>().HasOne(o => o.RequiredUpdate).WithMany().HasForeignKey(o => o.RequiredUpdateId).IsRequired(false);
            modelBuilder.Entity<Update>().HasOne(o => o.GroupAssignment).WithMany().HasForeignKey(o => o.GroupAssignmentId).IsRequired(false);

            // Shared primary key: ProductLicense.Id is both the license's key and its foreign key
            // to Product. Product 12 therefore owns license 12, a license cannot exist without its
            // product, and deleting the product deletes the license.
            modelBuilder.Entity<Product>()
                .HasOne(p => p.ProductLicense)
                .WithOne()
                .HasForeignKey<ProductLicense>(pl => pl.Id)
                .IsRequired(true)
                .OnDelete(DeleteBehavior.Cascade);

            // One-to-one through GroupAssignment.ProductId: a product has at most one assignment,
            // and deleting the product deletes that assignment.
            modelBuilder.Entity<Product>()
                .HasOne(p => p.GroupAssignment)
                .WithOne()
                .HasForeignKey<GroupAssignment>(ga => ga.ProductId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Cascade);

            // Same shape for pending products, using a second nullable column, PendingProductId,
            // on the same GroupAssignment table.
            modelBuilder.Entity<PendingProduct>()
                .HasOne(pp => pp.GroupAssignment)
                .WithOne()
                .HasForeignKey<GroupAssignment>(ga => ga.PendingProductId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Cascade);

            // Database-level rule that exactly one owner column is filled. ProductId 5 with
            // PendingProductId null passes, while both null or both filled is rejected by SQLite
            // on insert or update. The rule is part of the schema, so it applies to tables created
            // from this model.
            modelBuilder.Entity<GroupAssignment>()
                .ToTable(table => table.HasCheckConstraint(
                    "CK_GroupAssignment_OnlyOneTarget",
                    "(\"ProductId\" IS NOT NULL AND \"PendingProductId\" IS NULL) OR (\"ProductId\" IS NULL AND \"PendingProductId\" IS NOT NULL)"));

            // Deleting a parent group sets ParentId to null on its direct children, which makes
            // them top-level groups; the subtree is not deleted.
            modelBuilder.Entity<Group>().HasOne(p => p.Parent).WithMany().OnDelete(DeleteBehavior.SetNull);
            // Deleting a group removes its alarm settings and its group assignments.
            modelBuilder.Entity<AlarmSetting>().HasOne(p => p.Group).WithMany().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<GroupAssignment>().HasOne(p => p.Group).WithMany().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<AlarmSetting>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
            // NoAction means notifications linked to a deleted product only through ProductId are
            // not removed by this rule. Notifications reached through an alarm setting are
            // removed, because Product cascades to AlarmSetting and AlarmSetting cascades to
            // Notification. Rows left pointing at the product must be cleared first while foreign
            // keys are enforced.
            modelBuilder.Entity<Notification>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.NoAction);
            modelBuilder.Entity<Element>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Deleting a product does not remove wireless interfaces through this relationship.
            // They are removed when their WirelessElement is deleted.
            modelBuilder.Entity<WirelessInterface>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.NoAction);
            modelBuilder.Entity<NetworkInterface>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Reference configurations outlive their product: the delete clears their ProductId.
            modelBuilder.Entity<ReferenceConfiguration>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<Update>().HasOne(p => p.Product).WithMany().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<WirelessInterface>().HasOne(p => p.WirelessElement).WithMany().OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Notification>().HasOne(p => p.AlarmSetting).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Restrict blocks deleting a reference configuration template or a firmware while any
            // group still points at it. The referencing groups have to be changed or removed
            // first.
            modelBuilder.Entity<Group>().HasOne(p => p.ReferenceConfigurationTemplate).WithMany().OnDelete(DeleteBehavior.Restrict);
            modelBuilder.Entity<Group>().HasOne(p => p.Firmware).WithMany().OnDelete(DeleteBehavior.Restrict);
            // Deleting an update clears RequiredUpdateId on the updates that required it. Deleting
            // a group assignment removes every update attached to it.
            modelBuilder.Entity<Update>().HasOne(u => u.RequiredUpdate).WithMany().OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<Update>().HasOne(u => u.GroupAssignment).WithMany().OnDelete(DeleteBehavior.Cascade);

            // Custome type to store in DB as string in JSON format
            var jsonSerializerOptions = new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            };

            // Each HasConversion pair stores the property as one text column: the first lambda
            // writes JSON and the second parses it back into the declared type. Existing rows are
            // parsed with the current type on every read, so a property type change must stay
            // compatible with the JSON already stored.
            modelBuilder.Entity<Product>().Property(entity => entity.NTPServerNames).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<string>>(v, jsonSerializerOptions));

            modelBuilder.Entity<Product>().Property(entity => entity.CurrentStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<ProductStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<Product>().Property(entity => entity.RoamingCollectionOptions).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<RoamingCollectionOptions>(v, jsonSerializerOptions));

            modelBuilder.Entity<Product>().Property(entity => entity.SyslogCollectionOptions).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<SyslogCollectionOptions>(v, jsonSerializerOptions));

            // The same BandwidthItemStatus type is stored this way on both Element and
            // WirelessInterface.
            modelBuilder.Entity<Element>().Property(entity => entity.CurrentBandwidthStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<BandwidthItemStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<CellularElement>().Property(entity => entity.CurrentStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<CellularElementStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<WirelessInterface>().Property(entity => entity.CurrentStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<WirelessInterfaceStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<WirelessInterface>().Property(entity => entity.CurrentBandwidthStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<BandwidthItemStatus>(v, jsonSerializerOptions));

            // A list round-trips as one JSON array. For example, two mesh link statuses become a
            // single text value holding a two-element array.
            modelBuilder.Entity<WirelessInterface>().Property(entity => entity.CurrentMeshLinkStatuses).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<MeshLinkStatus>>(v, jsonSerializerOptions));

            modelBuilder.Entity<NetworkInterface>().Property(entity => entity.CurrentStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<NetworkInterfaceStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<NetworkInterface>().Property(entity => entity.AssociatedInterfaceNames).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<string>>(v, jsonSerializerOptions));

            modelBuilder.Entity<AssociatedClient>().Property(entity => entity.CurrentStatus).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<AssociatedClientStatus>(v, jsonSerializerOptions));

            modelBuilder.Entity<GroupAssignment>().Property(entity => entity.CustomizationData).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.CustomizationUpdateData>(v, jsonSerializerOptions));

            // Both directions are guarded here. A null list is written as an empty JSON array, and
            // an empty column text reads back as an empty list instead of failing, because
            // JsonSerializer.Deserialize throws on empty input.
            modelBuilder.Entity<ReferenceConfiguration>().Property(entity => entity.CompatibleProductCodes).HasConversion(
                v => JsonSerializer.Serialize(v ?? new List<int>(), jsonSerializerOptions),
                v => string.IsNullOrEmpty(v) ? new List<int>() : JsonSerializer.Deserialize<List<int>>(v, jsonSerializerOptions));

            // Conversions for Customizable data
            modelBuilder.Entity<ReferenceConfigurationTemplate>().Property(entity => entity.CustomizableData).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.CustomizableData.CustomizableProductData>(v, jsonSerializerOptions));

            // Conversions for Wireless Element update filters
            modelBuilder.Entity<WirelessElementUpdate>().Property(entity => entity.Filters).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateWirelessElementFilterKey>>>(v, jsonSerializerOptions));

            // Conversions for Wireless Interface update filters
            modelBuilder.Entity<WirelessInterfaceUpdate>().Property(entity => entity.Filters).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>>>(v, jsonSerializerOptions));

            // Conversions for Network Interface update filters
            modelBuilder.Entity<NetworkInterfaceUpdate>().Property(entity => entity.Filters).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>>>(v, jsonSerializerOptions));

            // Conversions for the multiple update types
            modelBuilder.Entity<ConfigurationFileUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.ConfigurationFileUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<FirmwareUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.FirmwareUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<WirelessElementUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.WirelessElementUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<WirelessInterfaceUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.WirelessInterfaceUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<NetworkInterfaceUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.NetworkInterfaceUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<WebServerUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.WebServerUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<StatusSettingUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.StatusSettingUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<SystemUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.SystemUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<HighVolumeDataCollectionUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.HighVolumeDataCollectionUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<ConfigurationTemplateUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.ConfigurationTemplateUpdateData>(v, jsonSerializerOptions));

            modelBuilder.Entity<ResetToFactoryUpdate>().Property(entity => entity.Data).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<Data.Models.Updates.ResetToFactoryUpdateData>(v, jsonSerializerOptions));

            // License requests
            modelBuilder.Entity<ProductLicense>().Property(entity => entity.PendingLicenseRequest).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<LicenseRequest>(v, jsonSerializerOptions));

            modelBuilder.Entity<PendingProduct>().Property(entity => entity.PendingLicenseRequest).HasConversion(
                v => JsonSerializer.Serialize(v, jsonSerializerOptions),
                v => JsonSerializer.Deserialize<LicenseRequest>(v, jsonSerializerOptions));
        }

        /// <summary>
        /// Each converter here passes the value through unchanged on write and calls
        /// GetKindSpecifiedDateTime with DateTimeKind.Utc only on values read back. SQLite keeps no
        /// DateTimeKind, so without this step a value read back could arrive with Kind Unspecified,
        /// and ToUniversalTime would then treat it as local time and shift it.
        /// </summary>
        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
            // Warning : PostgreSql wants dates in UTC format. For SqlServer/Sqlite, we don't enforce it since it makes no sense during the debug phase, which only uses Sqlite)
            // We better define by default for each DateTime field with the conversion to UTC format (does nothing if DateTimeKind comes not from a Read from Db)
            modelBuilder.Entity<Group>().Property(group => group.CreationDateTime_Utc).HasConversion(group => group, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            // Product has three such timestamps, and each needs its own line; a DateTime property
            // without an entry here gets no kind on read.
            modelBuilder.Entity<Product>().Property(product => product.AssociationDateTime_Utc).HasConversion(product => product, associationDateTime_Utc => associationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Product>().Property(product => product.RoamingCollectionEndDateTime_Utc).HasConversion(product => product, roamingCollectionEndDateTime_Utc => roamingCollectionEndDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Product>().Property(product => product.SyslogCollectionEndDateTime_Utc).HasConversion(product => product, syslogCollectionEndDateTime_Utc => syslogCollectionEndDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<PendingProduct>().Property(pendingProduct => pendingProduct.CreationDateTime_Utc).HasConversion(pendingProduct => pendingProduct, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<AssociatedClient>().Property(associatedClient => associatedClient.FirstConnectionDateTime_Utc).HasConversion(associatedClient => associatedClient, firstConnectionDateTime_Utc => firstConnectionDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Notification>().Property(notification => notification.CreationDateTime_Utc).HasConversion(notification => notification, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Notification>().Property(notification => notification.TriggerDateTime_Utc).HasConversion(notification => notification, triggerDateTime_Utc => triggerDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            // The lambda parameter name differs from the mapped property, but the configured
            // property is CreationDateTime_Utc.
            modelBuilder.Entity<ReferenceConfiguration>().Property(referenceConfiguration => referenceConfiguration.CreationDateTime_Utc).HasConversion(referenceConfiguration => referenceConfiguration, downloadDateTime_Utc => downloadDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Update>().Property(update => update.PredictedDateTime_Utc).HasConversion(update => update, predictedDateTime_Utc => predictedDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Update>().Property(update => update.NextAttemptExecutionDateTime_Utc).HasConversion(update => update, nextAttemptExecutionDateTime_Utc => nextAttemptExecutionDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<Update>().Property(update => update.ExecutionDateTime_Utc).HasConversion(update => update, executionDateTime_Utc => executionDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<MapView>().Property(mapView => mapView.CreationDateTime_Utc).HasConversion(mapView => mapView, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));

            // License requests
            modelBuilder.Entity<LicenseStatus>().Property(licenseStatus => licenseStatus.LastUpdateDateTime_Utc).HasConversion(licenseStatus => licenseStatus, lastUpdateDateTime_Utc => lastUpdateDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<ActivatedLicense>().Property(activatedLicense => activatedLicense.ActivationDateTime_Utc).HasConversion(activatedLicense => activatedLicense, activationDateTime_Utc => activationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<ProductLicense>().Property(productLicense => productLicense.ExpirationDateTime_Utc).HasConversion(productLicense => productLicense, expirationDateTime_Utc => expirationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<ProductLicense>().Property(productLicense => productLicense.ActivatedExpirationDateTime_Utc).HasConversion(productLicense => productLicense, activatedExpirationDateTime_Utc => activatedExpirationDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));

            // GroupAssignment deployment/assignment date conversions
            modelBuilder.Entity<GroupAssignment>().Property(ga => ga.AssignmentDateTime_Utc)
                .HasConversion(ga => ga, assignmentDateTime_Utc => assignmentDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<GroupAssignment>().Property(ga => ga.ScheduledDeploymentDateTime_Utc)
                .HasConversion(ga => ga, scheduledDeploymentDateTime_Utc => scheduledDeploymentDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
            modelBuilder.Entity<GroupAssignment>().Property(ga => ga.LastDeploymentAttemptDateTime_Utc)
                .HasConversion(ga => ga, lastDeploymentAttemptDateTime_Utc => lastDeploymentAttemptDateTime_Utc.GetKindSpecifiedDateTime(System.DateTimeKind.Utc));
        }

        /// <summary>
        /// Forwards to the two-argument overload, passing typeof(IOperationalModel).
        /// </summary>
        public override void SetModelDefaultSeedAndIncrementValues(ModelBuilder modelBuilder)
        {
            SetModelDefaultSeedAndIncrementValues(modelBuilder, typeof(IOperationalModel));
        }

        /// <summary>
        /// Left empty: this context adds no seed rows during model building. Its data can arrive
        /// through ImportJsonData.
        /// </summary>
        public override void SetModelDefaultSeedData(ModelBuilder modelBuilder)
        {
        }

        /// <summary>
        /// Removes every row with a plain DELETE statement; isKeyAutoGenerated is not used in this
        /// body. DELETE does not reset SQLite AUTOINCREMENT counters, so new keys continue after
        /// the old ones on such tables. tableName is placed into the SQL text as given, so it must
        /// be an exact table name.
        /// </summary>
        public override void ResetTable(string tableName, bool isKeyAutoGenerated)
        {
            Database.ExecuteSqlRaw("DELETE FROM " + tableName);
        }

        /// <summary>
        /// Does nothing when the folder does not exist. Batches run one type at a time, with
        /// referenced rows first: groups before the settings that point at groups, and products
        /// before elements, interfaces, notifications and updates. This lets foreign keys resolve
        /// as rows are inserted.
        /// </summary>
        public override void ImportJsonData(string jsonDataFolderPath)
        {
            if (Directory.Exists(jsonDataFolderPath) == true)
            {
                // Master data
                ImportJsonData<Group>(Data.Models.IWmModel.ImportJsonData<Group>(jsonDataFolderPath));
                ImportJsonData<AlarmSetting>(Data.Models.IWmModel.ImportJsonData<AlarmSetting>(jsonDataFolderPath));
                ImportJsonData<ClientSetting>(Data.Models.IWmModel.ImportJsonData<ClientSetting>(jsonDataFolderPath));
                ImportJsonData<CollectSetting>(Data.Models.IWmModel.ImportJsonData<CollectSetting>(jsonDataFolderPath));
                ImportJsonData<DiscoverySetting>(Data.Models.IWmModel.ImportJsonData<DiscoverySetting>(jsonDataFolderPath));
                ImportJsonData<CommandSetting>(Data.Models.IWmModel.ImportJsonData<CommandSetting>(jsonDataFolderPath));
                ImportJsonData<NotificationSetting>(Data.Models.IWmModel.ImportJsonData<NotificationSetting>(jsonDataFolderPath));
                ImportJsonData<AccountSetting>(Data.Models.IWmModel.ImportJsonData<AccountSetting>(jsonDataFolderPath));
                ImportJsonData<DashboardSetting>(Data.Models.IWmModel.ImportJsonData<DashboardSetting>(jsonDataFolderPath));

                // Operational data and user data
                ImportJsonData<Product>(Data.Models.IWmModel.ImportJsonData<Product>(jsonDataFolderPath));
                ImportJsonData<Element>(Data.Models.IWmModel.ImportJsonData<Element>(jsonDataFolderPath));
                // These batches pass "Element" as ImportColumnName, the same name as the Element
                // batch imported just before them.
                ImportJsonData<WirelessElement>(Data.Models.IWmModel.ImportJsonData<WirelessElement>(jsonDataFolderPath), ImportColumnName: "Element");
                ImportJsonData<CellularElement>(Data.Models.IWmModel.ImportJsonData<CellularElement>(jsonDataFolderPath), ImportColumnName: "Element");
                ImportJsonData<GnssElement>(Data.Models.IWmModel.ImportJsonData<GnssElement>(jsonDataFolderPath), ImportColumnName: "Element");
                ImportJsonData<WirelessInterface>(Data.Models.IWmModel.ImportJsonData<WirelessInterface>(jsonDataFolderPath));
                ImportJsonData<NetworkInterface>(Data.Models.IWmModel.ImportJsonData<NetworkInterface>(jsonDataFolderPath));
                ImportJsonData<Notification>(Data.Models.IWmModel.ImportJsonData<Notification>(jsonDataFolderPath));
                ImportJsonData<AssociatedClient>(Data.Models.IWmModel.ImportJsonData<AssociatedClient>(jsonDataFolderPath));
                ImportJsonData<ReferenceConfiguration>(Data.Models.IWmModel.ImportJsonData<ReferenceConfiguration>(jsonDataFolderPath));
                ImportJsonData<Update>(Data.Models.IWmModel.ImportJsonData<Update>(jsonDataFolderPath));
                // The update batches do the same with "Update" and run after the plain Update
                // batch.
                ImportJsonData<ConfigurationFileUpdate>(Data.Models.IWmModel.ImportJsonData<ConfigurationFileUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<FirmwareUpdate>(Data.Models.IWmModel.ImportJsonData<FirmwareUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<WirelessElementUpdate>(Data.Models.IWmModel.ImportJsonData<WirelessElementUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<WirelessInterfaceUpdate>(Data.Models.IWmModel.ImportJsonData<WirelessInterfaceUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<NetworkInterfaceUpdate>(Data.Models.IWmModel.ImportJsonData<NetworkInterfaceUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<WebServerUpdate>(Data.Models.IWmModel.ImportJsonData<WebServerUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<StatusSettingUpdate>(Data.Models.IWmModel.ImportJsonData<StatusSettingUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
                ImportJsonData<SystemUpdate>(Data.Models.IWmModel.ImportJsonData<SystemUpdate>(jsonDataFolderPath), ImportColumnName: "Update");
            }
        }

        /// <summary>
        /// Returns an empty string instead of a query, so a caller has to check for empty before
        /// running it.
        /// </summary>
        public override string GetFormattedAverageTableRowSizeQuery(string tableName)
        {
            // Not supported by this Db
            return "";
        }

        /// <summary>
        /// Tells the database manager services which EDatabaseContext value this context stands
        /// for.
        /// </summary>
        public override Services.DatabaseManagerServices.EDatabaseContext GetRelatedDatabaseContext()
        {
            return Services.DatabaseManagerServices.EDatabaseContext.OperationalDbContext;
        }
    }
}
