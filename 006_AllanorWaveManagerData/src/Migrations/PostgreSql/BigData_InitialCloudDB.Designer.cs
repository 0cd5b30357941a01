using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql
{
    public partial class BigData_InitialCloudDB : Migration
    {
        /// <summary>
        /// Creates the tables of the context's current model, as the context itself scripts them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            using var dbContext = new PostgreSqlBigDataDbContext();
            migrationBuilder.Sql(dbContext.Database.GenerateCreateScript());
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "BandwidthRecord");

            migrationBuilder.DropTable(
                name: "CellularElementRecord");

            migrationBuilder.DropTable(
                name: "GnssRecord");

            migrationBuilder.DropTable(
                name: "RoamingRecord");

            migrationBuilder.DropTable(
                name: "Syslog");

            migrationBuilder.DropTable(
                name: "WirelessInterfaceRecord");

            migrationBuilder.DropTable(
                name: "Wmlog");
        }
    }
}
