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
