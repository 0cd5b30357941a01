/*
 * Defines the Entity Framework Core context for the operational data: products with their
 * elements, networks, functions, records, updates, settings, notifications and logs. When no
 * options reach it, OnConfiguring points it at a SQLite file in the machine-wide application data
 * folder. The overrides supply WmDbContext's model steps: seeding three Identity roles, giving
 * each foreign key its delete behaviour, marking date-times read from the store as UTC, and
 * passing IBaseOperationnalModel to the base seed-and-increment overload. ImportJsonData loads
 * JSON files parent before child, so each row's references already exist. GetContext builds a
 * fresh instance.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.IO;

using Allanor.WaveManager.Server.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Allanor.WaveManager.Shared;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    public class DefaultOperationalDbContext : WmDbContext
    {
        public DefaultOperationalDbContext()
            : base()
        {
        }

        // OperationalSettings
        public DbSet<AlarmSetting> AlarmSettings { get; set; }
        public DbSet<ClientSetting> ClientSettings { get; set; }
        public DbSet<OperationalSetting> OperationalSettings { get; set; }
        public DbSet<NotificationSetting> NotificationSettings { get; set; }

        //Operational
        public DbSet<Element> Elements { get; set; }
        /// <summary>
        /// CellularElement and GpsElement rows are imported under the Element entity name in
        /// ImportJsonData, next to the Elements set.
        /// </summary>
        public DbSet<CellularElement> ElementsCellulaire { get; set; }
        public DbSet<GpsElement> ElementsGps { get; set; }
        public DbSet<GpsRecord> GpsRecords { get; set; }
        public DbSet<Function> Functions { get; set; }
        public DbSet<FunctionRecord> FunctionRecords { get; set; }
        public DbSet<Network> Networks { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ReferenceConfiguration> ReferenceConfigurations { get; set; }
        public DbSet<Update> Updates { get; set; }
        /// <summary>
        /// The typed update sets below are imported under the Update entity name, reusing Update's
        /// IsIdAutoGenerated flag.
        /// </summary>
        public DbSet<IPAddressUpdate> IPAddressUpdates { get; set; }
        public DbSet<FirmwareUpdate> FirmwareUpdates { get; set; }
        public DbSet<SsidUpdate> SsidUpdates { get; set; }
        public DbSet<ChannelUpdate> ChannelUpdates { get; set; }
        public DbSet<HttpsCertificateUpdate> HttpsCertificateUpdates { get; set; }
        public DbSet<TelemetrySettingUpdate> TelemetrySettingUpdates { get; set; }
        public DbSet<Wmlog> Wmlogs { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Notification> Notifications { get; set; }        
        public DbSet<Interface> Interfaces { get; set; }
        public DbSet<AccountSetting> AccountSettings { get; set; }
        public DbSet<RoamingRecord> RoamingRecords { get; set; }
        public DbSet<DashboardSetting> DashboardSettings { get; set; }

        /// <summary>
        /// The file path is used only when no options were passed in, so an injected configuration
        /// takes precedence. For example, on Windows the path resolves under ProgramData to
        /// Allanor\WaveManager3\WaveManagerDB.db.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                // CommonApplicationData is machine-wide rather than per user, so every account
                // that runs the server resolves the same database file.
                var CommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var dbFolderPath = Path.Combine(CommonApplicationData, "Allanor", "WaveManager3");

                // Ensure the directory exists
                Directory.CreateDirectory(dbFolderPath);

                // Combine the directory path and file name to create the full database path
                var dbFilePath = Path.Combine(dbFolderPath, "WaveManagerDB.db");

                // SQLite creates the file on first open if it is missing, but not its folder,
                // which is why CreateDirectory has to run before this connection is used.
                optionsBuilder.UseSqlite($"Data Source={dbFilePath};");
            }
        }

        public override void SetIdentityMigrations(ModelBuilder modelBuilder)
        {
            // HasData needs fixed keys, and the concurrency stamps are fixed literals too; if
            // either were generated at run time, each new migration would see changed seed rows
            // and emit updates for them. NormalizedName is the upper-cased description, because
            // Identity looks roles up by the normalized name.
            modelBuilder.Entity<IdentityRole>().HasData(
                new IdentityRole
                {
                    Id = "ADMINISTRATOR_ROLE",
                    Name = EUserRole.Administrator.GetDescription(),
                    NormalizedName = EUserRole.Administrator.GetDescription().ToUpper(),
                    ConcurrencyStamp = "efe32bea-ac67-469f-8226-8e59d71e0392"
                },
                new IdentityRole
                {
                    Id = "EDITOR_ROLE",
                    Name = EUserRole.Editor.GetDescription(),
                    NormalizedName = EUserRole.Editor.GetDescription().ToUpper(),
                    ConcurrencyStamp = "be9b81a5-4495-4417-bf6f-0bed402bcb4e"
                },
                new IdentityRole
                {
                    Id = "VIEWER_ROLE",
                    Name = EUserRole.Viewer.GetDescription(),
                    NormalizedName = EUserRole.Viewer.GetDescription().ToUpper(),
                    ConcurrencyStamp = "54d6808b-8a8e-4762-919c-7eb0a6f1aa27"
                }
            );
        }

        /// <summary>
        /// WithMany() with no argument declares no collection navigation on the principal side.
        /// Cascade and SetNull act in the database; ClientSetNull only nulls the key on dependents
        /// EF is tracking; NoAction leaves the delete to the database's own foreign key checks.
        /// </summary>
        public override void SetModelRelations(ModelBuilder modelBuilder)
        {
            // Deleting a Group keeps its products and sets their group key to null, which needs a
            // nullable key column.
            modelBuilder.Entity<Product>()
                .HasOne(p => p.Group)
                    .WithMany()
                    .OnDelete(DeleteBehavior.SetNull);

            // Deleting a Group removes its alarm settings, and through the Notification rule below
            // their notifications too, while products of that group only lose the link.
            modelBuilder.Entity<AlarmSetting>()
                .HasOne(p => p.Group)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            // Deleting a Product removes its elements, and the Function rule below then removes
            // the functions of those elements, and their function and roaming records after them.
            modelBuilder.Entity<Element>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Network>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<ReferenceConfiguration>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Update>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Wmlog>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            // Functions still disappear with their Product through the Product→Element→Function
            // cascade, so this direct link adds no second cascade path.
            modelBuilder.Entity<Function>()
                .HasOne(p => p.Product)
                .WithMany()
                .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<Function>()
                .HasOne(p => p.Element)
                    .WithMany()
                    .OnDelete(DeleteBehavior.Cascade);

            // ClientSetNull: when a Network is deleted, only elements loaded in this context get
            // their network key cleared before saving; untracked rows are left to the database's
            // foreign key rules.
            modelBuilder.Entity<Element>()
                    .HasOne(p => p.Network)
                        .WithMany()
                        .OnDelete(DeleteBehavior.ClientSetNull);

            // Same client-side rule as for elements: functions lose their network link only if
            // they are tracked when the Network is deleted.
            modelBuilder.Entity<Function>()
                    .HasOne(p => p.Network)
                        .WithMany()
                        .OnDelete(DeleteBehavior.ClientSetNull);

            // Records hang off their Function, so deleting a Function, or an Element or Product
            // above it, removes its records.
            modelBuilder.Entity<FunctionRecord>()
                    .HasOne(f => f.Function)
                        .WithMany()
                        .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<RoamingRecord>()
                    .HasOne(p => p.Function)
                        .WithMany()
                        .OnDelete(DeleteBehavior.Cascade);

            // Records are already reached from Product through Element and Function, so the direct
            // Product link takes no action of its own.
            modelBuilder.Entity<FunctionRecord>()
                    .HasOne(p => p.Product)
                        .WithMany()
                        .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<RoamingRecord>()
                    .HasOne(p => p.Product)
                        .WithMany()
                        .OnDelete(DeleteBehavior.NoAction);

            // GPS records follow their GPS element: deleting the element removes them.
            modelBuilder.Entity<GpsRecord>()
                    .HasOne(f => f.GpsElement)
                        .WithMany()
                        .OnDelete(DeleteBehavior.Cascade);

            // No action on the Product link; record removal relies on the cascade through the GPS
            // element.
            modelBuilder.Entity<GpsRecord>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.NoAction);

            // Deleting a Product clears the product link on its alarm settings instead of deleting
            // them, unlike the Group link above, which deletes them.
            modelBuilder.Entity<AlarmSetting>()
                .HasOne(p => p.Product)
                    .WithMany()
                    .OnDelete(DeleteBehavior.SetNull);

            // A notification is removed when either its Product or its AlarmSetting is deleted,
            // whichever happens first.
            modelBuilder.Entity<Notification>()
                    .HasOne(p => p.Product)
                        .WithMany()
                        .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<Notification>()
                    .HasOne(p => p.AlarmSetting)
                        .WithMany()
                        .OnDelete(DeleteBehavior.Cascade);

            // Deleting a user keeps the log rows and clears their user key.
            modelBuilder.Entity<Wmlog>()
                     .HasOne(p => p.User)
                         .WithMany()
                         .OnDelete(DeleteBehavior.SetNull);                     

            // Updates outlive the user who made them; only the user key is set to null.
            modelBuilder.Entity<Update>()
                     .HasOne(p => p.User)
                         .WithMany()
                         .OnDelete(DeleteBehavior.SetNull);
        }

        /// <summary>
        /// Each conversion writes the value unchanged and, on read, passes it through
        /// GetKindSpecifiedDateTime with DateTimeKind.Utc. New UTC date-time properties need their
        /// own entry here to be read the same way.
        /// </summary>
        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
            // The record reception and production times also declare a datetime2 column type; the
            // other properties below leave the column type to the provider.
            modelBuilder.Entity<FunctionRecord>()
               .Property(functionRecord => functionRecord.ReceptionDateTime_Utc)
               .HasConversion(functionRecord => functionRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc))
               .HasColumnType("datetime2");

            modelBuilder.Entity<FunctionRecord>()
               .Property(functionRecord => functionRecord.ProductionDateTime_Utc)
               .HasConversion(functionRecord => functionRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc))
               .HasColumnType("datetime2");

            modelBuilder.Entity<GpsRecord>()
               .Property(gpsRecord => gpsRecord.ReceptionDateTime_Utc)
               .HasConversion(gpsRecord => gpsRecord, receptionDateTime => receptionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc))
               .HasColumnType("datetime2");

            modelBuilder.Entity<GpsRecord>()
               .Property(gpsRecord => gpsRecord.ProductionDateTime_Utc)
               .HasConversion(gpsRecord => gpsRecord, productionDateTime => productionDateTime.GetKindSpecifiedDateTime(DateTimeKind.Utc))
               .HasColumnType("datetime2");

            // No column type is given from here on, except RoamingRecord's reception time, so
            // these columns use the provider's default mapping for DateTime.
            modelBuilder.Entity<Group>()
               .Property(group => group.CreationDateTime_Utc)
               .HasConversion(group => group, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Notification>()
               .Property(notification => notification.CreationDateTime_Utc)
               .HasConversion(notification => notification, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Notification>()
               .Property(notification => notification.TriggerDateTime_Utc)
               .HasConversion(notification => notification, triggerDateTime_Utc => triggerDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Product>()
               .Property(product => product.DetectionDateTime_Utc)
               .HasConversion(product => product, detectionDateTime_Utc => detectionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Product>()
               .Property(product => product.DiscoveryDateTime_Utc)
               .HasConversion(product => product, discoveryDateTime_Utc => discoveryDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<ReferenceConfiguration>()
               .Property(referenceConfiguration => referenceConfiguration.DownloadDateTime_Utc)
               .HasConversion(referenceConfiguration => referenceConfiguration, downloadDateTime_Utc => downloadDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<RoamingRecord>()
               .Property(roamingRecord => roamingRecord.ReceptionDateTime_Utc)
               .HasConversion(roamingRecord => roamingRecord, receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc))
               .HasColumnType("datetime2");

            modelBuilder.Entity<Update>()
               .Property(update => update.PredictedDateTime_Utc)
               .HasConversion(update => update, predictedDateTime_Utc => predictedDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Update>()
               .Property(update => update.NextAttemptExecutionDateTime_Utc)
               .HasConversion(update => update, nextAttemptExecutionDateTime_Utc => nextAttemptExecutionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Update>()
               .Property(update => update.ExecutionDateTime_Utc)
               .HasConversion(update => update, executionDateTime_Utc => executionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));

            modelBuilder.Entity<Wmlog>()
               .Property(wmlog => wmlog.CreationDateTime_Utc)
               .HasConversion(wmlog => wmlog, creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc));
        }

        /// <summary>
        /// Delegates to the base overload, giving it typeof(IBaseOperationnalModel) as the type to
        /// work from.
        /// </summary>
        public override void SetModelDefaultSeedAndIncrementValues(ModelBuilder modelBuilder)
        {
            SetModelDefaultSeedAndIncrementValues(modelBuilder, typeof(IBaseOperationnalModel));
        }
        public override string ReseedIdentityRequestFormat => "";
        /// <summary>
        /// Parcours tous les fichiers json du répertoire jsonDataFolderPath pour appliquer les données dans la DB
        /// Dans l'ordre
        /// 1 D'abord les enums
        /// 2 Puis le modèles qui ne sont pas des Navigations property
        /// 3 Ensuite les Navigations property.
        /// </summary>
        /// <param name="jsonDataFolderPath"></param>
        public override void ImportJsonData(string jsonDataFolderPath)
        {
            //Vérifie que le répertoire est present
            if (Directory.Exists(jsonDataFolderPath))
            {
                //Fichier au 1er niveau qui sont les enums
                //Pour l'instant on n'a pas d'ENUM

                //Fichier au 2eme niveau qui sont les modèles qui ne sont pas des navigation property
                ImportJsonData(IBaseWmModel.ImportJsonData<Interface>(jsonDataFolderPath), Interface.IsIdAutoGenerated);

                // Group comes before Product because products reference a group; Product then
                // precedes everything keyed to a product. Moving a type ahead of a type it
                // references can fail on foreign keys.
                ImportJsonData(IBaseWmModel.ImportJsonData<Group>(jsonDataFolderPath), Group.IsIdAutoGenerated);
                // Products are loaded before Network and Element, which both point to a product.
                ImportJsonData(IBaseWmModel.ImportJsonData<Product>(jsonDataFolderPath), Product.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<Network>(jsonDataFolderPath), Network.IsIdAutoGenerated);
                // Element precedes its cellular and GPS kinds and Function, which references both
                // an element and a network.
                ImportJsonData(IBaseWmModel.ImportJsonData<Element>(jsonDataFolderPath), Element.IsIdAutoGenerated);
                // The derived element kinds reuse Element's IsIdAutoGenerated flag and pass the
                // base entity's name as the third argument.
                ImportJsonData(IBaseWmModel.ImportJsonData<CellularElement>(jsonDataFolderPath), Element.IsIdAutoGenerated, nameof(Element));
                ImportJsonData(IBaseWmModel.ImportJsonData<GpsElement>(jsonDataFolderPath), Element.IsIdAutoGenerated, nameof(Element));
                ImportJsonData(IBaseWmModel.ImportJsonData<Function>(jsonDataFolderPath), Function.IsIdAutoGenerated);

                // Record types come after Function, GpsElement and Product, the rows they
                // reference.
                ImportJsonData(IBaseWmModel.ImportJsonData<RoamingRecord>(jsonDataFolderPath), RoamingRecord.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<GpsRecord>(jsonDataFolderPath), GpsRecord.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<FunctionRecord>(jsonDataFolderPath), FunctionRecord.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<ReferenceConfiguration>(jsonDataFolderPath), ReferenceConfiguration.IsIdAutoGenerated);
                // Alarm settings follow Group and Product; Notification further down follows both
                // Product and AlarmSetting.
                ImportJsonData(IBaseWmModel.ImportJsonData<AlarmSetting>(jsonDataFolderPath), AlarmSetting.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<ClientSetting>(jsonDataFolderPath), ClientSetting.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<OperationalSetting>(jsonDataFolderPath), OperationalSetting.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<NotificationSetting>(jsonDataFolderPath), NotificationSetting.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<Notification>(jsonDataFolderPath), Notification.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<Update>(jsonDataFolderPath), Update.IsIdAutoGenerated);
                // Each typed update reuses Update's flag and passes the base entity's name, after
                // the plain Update rows.
                ImportJsonData(IBaseWmModel.ImportJsonData<IPAddressUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                ImportJsonData(IBaseWmModel.ImportJsonData<FirmwareUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                ImportJsonData(IBaseWmModel.ImportJsonData<SsidUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                ImportJsonData(IBaseWmModel.ImportJsonData<ChannelUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                ImportJsonData(IBaseWmModel.ImportJsonData<HttpsCertificateUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                ImportJsonData(IBaseWmModel.ImportJsonData<TelemetrySettingUpdate>(jsonDataFolderPath), Update.IsIdAutoGenerated, nameof(Update));
                // Wmlog is loaded last, once the products it references are in place. If the
                // folder does not exist, nothing at all is imported and no error is raised.
                ImportJsonData(IBaseWmModel.ImportJsonData<Wmlog>(jsonDataFolderPath), Wmlog.IsIdAutoGenerated);               
            }
        }

        /// <summary>
        /// Returns a new context from the parameterless constructor; the caller owns it and should
        /// dispose it, as with any DbContext.
        /// </summary>
        public static WmDbContext GetContext()
        {
            return new DefaultOperationalDbContext();
        }
    }
}
