/*
 * Runs an Entity Framework Core migration against the PostgreSQL operational database. Up builds
 * the schema from the SQL script that a fresh context generates for its model at run time. Down
 * removes seventeen named tables, one drop operation each, carried out in the order listed.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql
{
    public partial class Operational_InitialCloudDB : Migration
    {
        /// <summary>
        /// Creates the tables of the context's current model, as the context itself scripts them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The context is created with its parameterless constructor and disposed when Up
            // returns; it only supplies the model for script generation.
            using var dbContext = new PostgreSqlOperationalDbContext();
            // Sql queues the whole generated create script as one raw operation, so the tables
            // match whatever model the code defines when this migration runs.
            migrationBuilder.Sql(dbContext.Database.GenerateCreateScript());
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AssociatedClient");

            migrationBuilder.DropTable(
                name: "ClientSetting");

            migrationBuilder.DropTable(
                name: "CollectSetting");

            migrationBuilder.DropTable(
                name: "CommandSetting");

            migrationBuilder.DropTable(
                name: "DashboardSetting");

            migrationBuilder.DropTable(
                name: "DiscoverySetting");

            migrationBuilder.DropTable(
                name: "MapView");

            migrationBuilder.DropTable(
                name: "NetworkInterface");

            migrationBuilder.DropTable(
                name: "Notification");

            migrationBuilder.DropTable(
                name: "NotificationSetting");

            migrationBuilder.DropTable(
                name: "ReferenceConfiguration");

            migrationBuilder.DropTable(
                name: "Update");

            migrationBuilder.DropTable(
                name: "WirelessInterface");

            // AlarmSetting, Element, Group and Product are dropped after the other thirteen
            // tables.
            migrationBuilder.DropTable(
                name: "AlarmSetting");

            migrationBuilder.DropTable(
                name: "Element");

            migrationBuilder.DropTable(
                name: "Group");

            migrationBuilder.DropTable(
                name: "Product");
        }
    }
}
