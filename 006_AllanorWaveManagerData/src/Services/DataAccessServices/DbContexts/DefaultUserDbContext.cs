/*
 * Entity Framework Core context for the user database, kept in a SQLite file under the
 * machine-wide application data folder. It exposes account settings, JWT records and ASP.NET Core
 * data protection keys. It also fills in the model hooks of the WmDbContext base: seeding three
 * identity roles, a cascade link from JwtData to User, UTC date handling and seed and increment
 * setup for IUserModel types. OnConfiguring builds the file path and creates its folder each time
 * options are configured.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts
{
    public class DefaultUserDbContext : WmDbContext, IDataProtectionKeyContext
    {
        public const string USER_DATABASE_IDENTIFIER = "ALLANOR";

        public DbSet<AccountSetting> AccountSettings { get; set; }
        public DbSet<JwtData> JwtDatas { get; set; }
        public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }

        public DefaultUserDbContext() : base()
        {

        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            string commonAppDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Allanor", "WaveManagerAAS");

            // SQLite cannot create a database file in a missing folder, so the folder is created
            // first; this call does nothing if the folder already exists.
            Directory.CreateDirectory(commonAppDataFolderPath);

            // The file name is the environment value, then the identifier, then a fixed suffix.
            // For example, an environment of "Dev" gives "Dev_<identifier>_WaveManagerUserDB.db",
            // so each environment gets its own file.
            var databaseFullPath = Path.Combine(commonAppDataFolderPath, _databaseEnvironment + "_" + USER_DATABASE_IDENTIFIER + "_WaveManagerUserDB.db");

            optionsBuilder.UseSqlite($"Data Source={databaseFullPath + ";"}");
        }

        public override void SetIdentityMigrations(ModelBuilder modelBuilder)
        {
            // The role Ids and concurrency stamps are fixed literals. HasData compares them
            // between migrations, so changing one makes the next migration update or re-insert
            // that role. NormalizedName is the upper-cased description, which is the form Identity
            // uses for role lookups.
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
                      });
        }

        public override void SetModelRelations(ModelBuilder modelBuilder)
        {
            // WithMany has no navigation, so User holds no JwtData collection. Deleting a user
            // removes its JwtData rows.
            modelBuilder.Entity<JwtData>()
               .HasOne(t => t.User)
               .WithMany()
               .OnDelete(DeleteBehavior.Cascade);
        }

        public override void SetModelDefaultDateTimeKinds(ModelBuilder modelBuilder)
        {
            // The value is written unchanged. On read it is tagged with DateTimeKind.Utc, because
            // values read back from SQLite do not keep their kind.
            modelBuilder.Entity<JwtData>()
                .Property(t => t.ExpirationTime_Utc)
                .HasConversion(
                    t => t,
                    expirationTime_Utc => expirationTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
                )
                ;

            modelBuilder.Entity<User>()
                .Property(t => t.ValidityEndDateTime_Utc)
                .HasConversion(
                    t => t,
                    validityEndDateTime_Utc => validityEndDateTime_Utc != null ? validityEndDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc) : (DateTime?)null
                )
                ;

            modelBuilder.Entity<User>()
                .Property(t => t.PasswordLastUpdateDateTime_Utc)
                .HasConversion(
                    t => t,
                    passwordLastUpdateDateTime_Utc => passwordLastUpdateDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
                )
                ;

            modelBuilder.Entity<User>()
                .Property(t => t.CreationDateTime_Utc)
                .HasConversion(
                    t => t,
                    creationDateTime_Utc => creationDateTime_Utc.GetKindSpecifiedDateTime(DateTimeKind.Utc)
                )
                ;
        }

        public override void SetModelDefaultSeedAndIncrementValues(ModelBuilder modelBuilder)
        {
            // Passes IUserModel to the base overload, which applies the seed and increment setup
            // to the matching model types.
            SetModelDefaultSeedAndIncrementValues(modelBuilder, typeof(IUserModel));

        }
       

        public override string GetFormattedAverageTableRowSizeQuery(string tableName)
        {
            return string.Empty;
        }

        public override void ResetTable(string tableName, bool isKeyAutoGenerated)
        {
            // Embedded double quotes are doubled so the table name stays one quoted identifier.
            // Only the rows are deleted; isKeyAutoGenerated is not used, so no key counter is
            // reset. A null tableName yields DELETE FROM "".
            Database.ExecuteSqlRaw("DELETE FROM \"" + tableName?.Replace("\"", "\"\"") + "\"");
        }


        public override void ImportJsonData(string jsonDataFolderPath)
        {
            
        }

        public override EDatabaseContext GetRelatedDatabaseContext()
        {
            // This tells callers that this context is the user database.
            return EDatabaseContext.UserDbContext;
        }
    }
}
