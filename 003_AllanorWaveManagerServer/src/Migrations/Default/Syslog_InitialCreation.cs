/*
 * Creates the three tables behind syslog storage: received log entries, a schema version record
 * and syslog settings. It seeds the version record with a single row, and Down removes all three
 * tables. The Designer partial class beside it describes the same model to EF Core as this
 * migration's target state, including that seeded row.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Allanor.WaveManager.Server.Migrations.Default
{
    /// <inheritdoc />
    public partial class Syslog_InitialCreation : Migration
    {
        /// <summary>
        /// The three CreateTable calls come before InsertData, because the seed insert needs
        /// SyslogDatabaseVersion to exist already.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both timestamps are DateTime values stored as TEXT and NOT NULL. The address,
            // product id and message text may be NULL.
            migrationBuilder.CreateTable(
                name: "Syslog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IPAddress = table.Column<string>(type: "TEXT", nullable: true),
                    Facility = table.Column<int>(type: "INTEGER", nullable: false),
                    Severity = table.Column<int>(type: "INTEGER", nullable: false),
                    ProductId = table.Column<string>(type: "TEXT", nullable: true),
                    ReceptionDateTime_Utc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ProductionDateTime_Utc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TextLog = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Syslog", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SyslogDatabaseVersion",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SyslogDBVersion = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SyslogDatabaseVersion", x => x.Id);
                });

            // SyslogSetting receives no seed row, so it starts empty. Every one of its int and
            // bool columns is NOT NULL and must be given a value on insert.
            migrationBuilder.CreateTable(
                name: "SyslogSetting",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsSyslogServerEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyslogSeverity = table.Column<int>(type: "INTEGER", nullable: false),
                    SyslogLinesPerPageNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    SyslogServerPort = table.Column<int>(type: "INTEGER", nullable: false),
                    SyslogStorageDepth_D = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SyslogSetting", x => x.Id);
                });

            // Inserts one row with Id 1 and SyslogDBVersion 1, matching the HasData entry in the
            // Designer model. Because Id uses Autoincrement, the next generated Id after this
            // explicit 1 is 2.
            migrationBuilder.InsertData(
                table: "SyslogDatabaseVersion",
                columns: new[] { "Id", "SyslogDBVersion" },
                values: new object[] { 1, 1 });
        }

        /// <summary>
        /// None of the three tables declares a foreign key, so the drop order is free. Dropping
        /// SyslogDatabaseVersion also discards the seeded version row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Syslog");

            migrationBuilder.DropTable(
                name: "SyslogDatabaseVersion");

            migrationBuilder.DropTable(
                name: "SyslogSetting");
        }
    }
}
