using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Shared.Extensions;

using Microsoft.EntityFrameworkCore;

using System.Linq.Expressions;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    /// <summary>
    /// Syslog context; on its own it uses a local SQLite file, and engine-specific subclasses
    /// replace the provider.
    /// </summary>
    public class DefaultSyslogDbContext : WmDbContext
    {
        /// <summary>
        /// Constructor
        /// Neede for migration
        /// </summary>
        public DefaultSyslogDbContext()
        {
        }

        #region Syslog DbSets
        public virtual DbSet<Syslog> Syslogs { get; set; }
        public DbSet<SyslogSetting> SyslogSettings { get; set; }
        #endregion

        #region Seup Datable
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                // The database lives under the machine-wide application data folder, shared by all
                // users of the machine.
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var dbPath = Path.Combine(folderPath, "Allanor", "WaveManager3");

                // SQLite will not create missing folders, so the directory is ensured first; this
                // is a no-op if it already exists.
                Directory.CreateDirectory(dbPath);

                var dbFile = Path.Combine(dbPath, "WaveManagerDB.db");

                optionsBuilder
                    .UseSqlite("Data Source=" + dbFile + ";");
            }
        }
        #endregion

        #region SQlite Syslog models configurations

        /// <summary>
        /// Sets identity migrations to avoid identity migraition issues
        /// </summary>
        /// <param name="modelBuilder"></param>
        public override void SetIdentityMigrations(ModelBuilder modelBuilder)
        {
            // Identity tables belong to the operational schema, so this context keeps them out of
            // its migrations.
            IgnoreIdentityMigrations(modelBuilder);
        }

        /// <summary>
        /// Sets tables and fields relations
        /// </summary>
        /// <param name="modelBuilder">Default data model for ORM in memory</param>
        public override void SetModelRelations(ModelBuilder modelBuilder)
        {

        }
        /// <summary>
        /// Sets and convert DateTime fields to DateTimeKind.Utc to be accepted by DateTimeOffset
        /// </summary>
        /// <param name="modelBuilder">Default data model for ORM in memory</param>
        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
            #region syslog dataTime conversion
            // Values read back are marked Utc so they convert to DateTimeOffset without local-time
            // shifting; values written pass through unchanged.
            modelBuilder.Entity<Syslog>()
                .Property(syslog => syslog.ProductionDateTime_Utc)
                .HasConversion<DateTime>(syslog => syslog,
                productionDateTime_Utc => productionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
                );

            modelBuilder.Entity<Syslog>()
                .Property(syslog => syslog.ReceptionDateTime_Utc)
                .HasConversion<DateTime>(syslog => syslog,
                receptionDateTime_Utc => receptionDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
                );
            #endregion
        }
        /// <summary>
        /// Sets and  all models identity column starting value is 1 and incremented by 1
        /// </summary>
        /// <param name="modelBuilder">Default data model for ORM in memory</param>
        public override void SetModelDefaultSeedAndIncrementValues(ModelBuilder modelBuilder)
        {
            // Only concrete types implementing IBaseSyslogModel get identity seed and increment
            // settings.
            SetModelDefaultSeedAndIncrementValues(modelBuilder, typeof(IBaseSyslogModel));
        }
        #endregion

        /// <summary>
        /// Empty because SQLite has no reseed statement here; subclasses supply one.
        /// </summary>
        public override string ReseedIdentityRequestFormat => "";


        /// <summary>
        /// Import Json date into the database
        /// </summary>
        /// <param name="jsonDataFolderPath">Folder path where Json data are located</param>
        public override void ImportJsonData(string jsonDataFolderPath)
        {

            // A missing folder is silently skipped, so nothing is imported and no error is raised.
            if (Directory.Exists(jsonDataFolderPath))
            {
                // Syslog and SyslogSetting are imported separately, each in its own transaction,
                // so one can succeed while the other rolls back.
                ImportJsonData(IBaseWmModel.ImportJsonData<Syslog>(jsonDataFolderPath), Syslog.IsIdAutoGenerated);
                ImportJsonData(IBaseWmModel.ImportJsonData<SyslogSetting>(jsonDataFolderPath), SyslogSetting.IsIdAutoGenerated);
           }
        }

        public static WmDbContext GetContext()
        {
            return new DefaultSyslogDbContext();
        }
    }
}
