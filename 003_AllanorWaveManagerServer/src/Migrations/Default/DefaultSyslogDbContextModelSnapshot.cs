/*
 * Records the EF Core model of DefaultSyslogDbContext, which EF compares with the live model to
 * work out what the next migration must change. It maps three application entities, Syslog,
 * SyslogSetting and User, plus the stock Identity role, claim, login and token entities. All
 * Identity tables, including the one backing User, are excluded from migrations, so this context
 * can query and relate them but never creates them. Editing this by hand changes what later
 * migrations think already exists.
 */
#pragma warning disable 612, 618
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace Allanor.WaveManager.Server.Migrations.Default
{
    /// <summary>
    /// EF finds the snapshot that belongs to a context through this attribute, so it must name the
    /// same context type the migrations use.
    /// </summary>
    [DbContext(typeof(Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts.DefaultSyslogDbContext))]
    internal class DefaultSyslogDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by string, not by CLR type, so the snapshot still builds when the
        /// model classes later change shape.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the EF Core version that wrote this model.
            _ = modelBuilder.HasAnnotation("ProductVersion", "6.0.8");

            // One row per stored log entry: source address and product id, numeric facility and
            // severity, the message text, and two timestamps.
            _ = modelBuilder.Entity("Allanor.WaveManager.Server.Models.Syslog", b =>
            {
                // The SqlServer annotations give an identity seed and increment of 1 (ids 1, 2,
                // 3...). Only the SQL Server provider reads them, while the INTEGER column type is
                // the SQLite form.
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")                
                    .HasAnnotation("SqlServer:IdentityIncrement", 1)
                    .HasAnnotation("SqlServer:IdentitySeed", 1L)
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("Facility")
                    .HasColumnType("INTEGER");

                // Strings without IsRequired map to nullable columns, and with no HasMaxLength
                // they are unbounded.
                _ = b
                    .Property<string>("IPAddress")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<string>("ProductId")
                    .HasColumnType("TEXT");

                // SQLite has no date type, so DateTime is stored as TEXT. No DateTimeKind is kept,
                // so the _Utc meaning rests entirely on the code that writes the value.
                _ = b
                    .Property<DateTime>("ProductionDateTime_Utc")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<DateTime>("ReceptionDateTime_Utc")
                    .HasColumnType("TEXT");

                _ = b.Property<int>("Severity")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<string>("TextLog")
                    .HasColumnType("TEXT");

                _ = b.HasKey("Id");

                _ = b.ToTable("Syslog");
            });

            // Holds the syslog server settings: an enabled flag, port, severity, lines per page
            // and storage depth.
            _ = modelBuilder.Entity("Allanor.WaveManager.Server.Models.SyslogSetting", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasAnnotation("SqlServer:IdentityIncrement", 1)
                    .HasAnnotation("SqlServer:IdentitySeed", 1L)
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // The bool is stored as INTEGER 0 or 1.
                _ = b.Property<bool>("IsSyslogServerEnabled")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<int>("SyslogLinesPerPageNumber")
                    .HasColumnType("INTEGER");

                _ = b.Property<int>("SyslogServerPort")
                    .HasColumnType("INTEGER");

                _ = b.Property<int>("SyslogSeverity")
                    .HasColumnType("INTEGER");

                _ = b.Property<int>("SyslogStorageDepth_D")
                    .HasColumnType("INTEGER");

                // Nothing here limits this table to one row, so code that treats it as a single
                // settings record must keep that rule itself.
                _ = b.HasKey("Id");

                _ = b.ToTable("SyslogSetting");
            });

            // Identity's user columns plus CompanyName, FirstName, LastName,
            // PasswordHashingAlgorithm and two timestamps.
            _ = modelBuilder.Entity("Allanor.WaveManager.Server.Models.User", b =>
            {
                // The string key has no value generation, so it must be set before the row is
                // inserted.
                _ = b
                    .Property<string>("Id")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<int>("AccessFailedCount")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<string>("CompanyName")
                    .HasColumnType("TEXT");

                // As a concurrency token, the original stamp goes into the WHERE clause of updates
                // and deletes. If another writer changed it, SaveChanges throws
                // DbUpdateConcurrencyException.
                _ = b
                    .Property<string>("ConcurrencyStamp")
                    .IsConcurrencyToken()
                    .HasColumnType("TEXT");

                // SQLite does not enforce length on TEXT, so the 256 limit lives only in model
                // metadata.
                _ = b
                    .Property<string>("Email")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                _ = b
                    .Property<bool>("EmailConfirmed")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<string>("FirstName")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<string>("LastName")
                    .HasColumnType("TEXT");

                _ = b.Property<bool>("LockoutEnabled")
                    .HasColumnType("INTEGER");

                // The DateTimeOffset is stored as TEXT; null means no lockout end is set.
                _ = b.Property<DateTimeOffset?>("LockoutEnd")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<string>("NormalizedEmail")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                _ = b.Property<string>("NormalizedUserName")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                _ = b.Property<string>("PasswordHash")
                    .HasColumnType("TEXT");                

                _ = b.Property<int>("PasswordHashingAlgorithm")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<DateTime>("PasswordLastUpdateDateTime_Utc")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<string>("PhoneNumber")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<bool>("PhoneNumberConfirmed")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<string>("SecurityStamp")
                    .HasColumnType("TEXT");

                _ = b
                    .Property<bool>("TwoFactorEnabled")
                    .HasColumnType("INTEGER");

                _ = b
                    .Property<string>("UserName")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                // Nullable, unlike PasswordLastUpdateDateTime_Utc, so a user with no validity end
                // is a valid state.
                _ = b
                    .Property<DateTime?>("ValidityEndDateTime_Utc")
                    .HasColumnType("TEXT");

                _ = b.HasKey("Id");

                // EmailIndex is not unique, so two users may share a normalized email at the
                // database level.
                _ = b.HasIndex("NormalizedEmail")
                    .HasDatabaseName("EmailIndex");

                // Unique index: inserting a second user with the same normalized name fails with
                // DbUpdateException.
                _ = b
                    .HasIndex("NormalizedUserName")
                    .IsUnique()
                    .HasDatabaseName("UserNameIndex");

                // Part of the model for queries and relationships, but migrations for this context
                // never create, alter or drop it. Queries fail unless the table already exists.
                _ = b.ToTable("AspNetUsers", t => t.ExcludeFromMigrations());
            });

            // Stock Identity role entity, keyed by a string id.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
            {
                _ = b
                    .Property<string>("Id")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("ConcurrencyStamp")
                    .IsConcurrencyToken()
                    .HasColumnType("TEXT");

                _ = b.Property<string>("Name")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                _ = b.Property<string>("NormalizedName")
                    .HasMaxLength(256)
                    .HasColumnType("TEXT");

                _ = b.HasKey("Id");

                // Role names must be unique once normalized.
                _ = b.HasIndex("NormalizedName")
                    .IsUnique()
                    .HasDatabaseName("RoleNameIndex");

                _ = b.ToTable("AspNetRoles", t => t.ExcludeFromMigrations());
            });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                _ = b.Property<string>("ClaimType")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("ClaimValue")
                    .HasColumnType("TEXT");

                // IsRequired makes RoleId NOT NULL, so every claim belongs to a role.
                _ = b.Property<string>("RoleId")
                    .IsRequired()
                    .HasColumnType("TEXT");

                _ = b.HasKey("Id");

                _ = b.HasIndex("RoleId");

                _ = b.ToTable("AspNetRoleClaims", t => t.ExcludeFromMigrations());
            });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                _ = b.Property<string>("ClaimType")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("ClaimValue")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("UserId")
                    .IsRequired()
                    .HasColumnType("TEXT");

                _ = b.HasKey("Id");

                _ = b.HasIndex("UserId");

                _ = b.ToTable("AspNetUserClaims", t => t.ExcludeFromMigrations());
            });

            // The composite key stops the same provider key from being linked twice, even to
            // different users.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
            {
                _ = b.Property<string>("LoginProvider")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("ProviderKey")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("ProviderDisplayName")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("UserId")
                    .IsRequired()
                    .HasColumnType("TEXT");

                _ = b.HasKey("LoginProvider", "ProviderKey");

                _ = b.HasIndex("UserId");

                _ = b.ToTable("AspNetUserLogins", t => t.ExcludeFromMigrations());
            });

            // The key (UserId, RoleId) lets a user hold each role at most once.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
            {
                _ = b
                    .Property<string>("UserId")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("RoleId")
                    .HasColumnType("TEXT");

                _ = b
                    .HasKey("UserId", "RoleId");

                _ = b.HasIndex("RoleId");

                _ = b.ToTable("AspNetUserRoles", t => t.ExcludeFromMigrations());
            });

            // A token is identified by user, provider and name together, so each user has one
            // value per provider and name.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
            {
                _ = b
                    .Property<string>("UserId")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("LoginProvider")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("Name")
                    .HasColumnType("TEXT");

                _ = b.Property<string>("Value")
                    .HasColumnType("TEXT");

                _ = b.HasKey("UserId", "LoginProvider", "Name");

                _ = b.ToTable("AspNetUserTokens", t => t.ExcludeFromMigrations());
            });


            // This second pass reopens entities already declared above to add their foreign keys.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
            {
                // The null navigation means neither side has a navigation property. Cascade delete
                // removes a role's claims with the role.
                _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                    .WithMany()
                    .HasForeignKey("RoleId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
            {
                // Deleting a user deletes its claims. Since these tables are excluded from
                // migrations, EF applies the cascade to tracked claims on SaveChanges, and no
                // constraint is created here.
                _ = b.HasOne("Allanor.WaveManager.Server.Models.User", null)
                    .WithMany()
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
            {
                // A user's external logins are removed with the user.
                _ = b.HasOne("Allanor.WaveManager.Server.Models.User", null)
                    .WithMany()
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // A link row has two required parents, so deleting either the role or the user removes
            // it.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
            {
                _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                    .WithMany()
                    .HasForeignKey("RoleId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Allanor.WaveManager.Server.Models.User", null)
                    .WithMany()
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
            {
                // A user's tokens are removed with the user.
                _ = b.HasOne("Allanor.WaveManager.Server.Models.User", null)
                    .WithMany()
                    .HasForeignKey("UserId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });
#pragma warning restore 612, 618
        }
    }
}
