using System;
using Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Allanor.WaveManager.Server.Migrations.Default
{
    [DbContext(typeof(DefaultSyslogDbContext))]
    [Migration("20220613150621_Syslog_InitialCreation")]
    partial class Syslog_InitialCreation
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "6.0.5");

            modelBuilder.Entity("Allanor.WaveManager.Server.Models.Syslog", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasAnnotation("SqlServer:IdentityIncrement", 1)
                        .HasAnnotation("SqlServer:IdentitySeed", 1L)
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("Facility")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IPAddress")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProductId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ProductionDateTime_Utc")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ReceptionDateTime_Utc")
                        .HasColumnType("TEXT");

                    b.Property<int>("Severity")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TextLog")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Syslog");
                });

            modelBuilder.Entity("Allanor.WaveManager.Server.Models.SyslogDatabaseVersion", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasAnnotation("SqlServer:IdentityIncrement", 1)
                        .HasAnnotation("SqlServer:IdentitySeed", 1L)
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int>("SyslogDBVersion")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("SyslogDatabaseVersion");

                    b.HasData(
                        new
                        {
                            Id = 1,
                            SyslogDBVersion = 1
                        });
                });

            modelBuilder.Entity("Allanor.WaveManager.Server.Models.SyslogSetting", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasAnnotation("SqlServer:IdentityIncrement", 1)
                        .HasAnnotation("SqlServer:IdentitySeed", 1L)
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("IsSyslogServerEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SyslogLinesPerPageNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SyslogServerPort")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SyslogSeverity")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SyslogStorageDepth_D")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("SyslogSetting");
                });
#pragma warning restore 612, 618
        }
    }
}
