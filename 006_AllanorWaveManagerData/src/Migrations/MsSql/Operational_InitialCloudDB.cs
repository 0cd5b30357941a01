/*
 * Creates and removes the operational database schema on SQL Server. Up has a freshly built
 * context script its own tables, while Down drops twenty named tables one at a time. The two sides
 * are kept in step only by hand.
 */
#nullable disable

using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.MsSql;

[DbContext(typeof(MsSqlOperationalDbContext))]
[Migration("20250605095139_Operational_InitialCloudDB")]
public partial class Operational_InitialCloudDB : Migration
{
    /// <summary>
    /// Creates the tables of the context's current model, as the context itself scripts them.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // No options are passed in, so the context uses whatever it configures for itself, and the
        // using declaration disposes it when Up returns.
        using var dbContext = new MsSqlOperationalDbContext();
        migrationBuilder.Sql(dbContext.Database.GenerateCreateScript());
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Table names are literal strings, so a table added to the model must also be listed here
        // or Down leaves it behind. Group, Product and the other last four go after the rest,
        // which matters if earlier tables hold foreign keys to them.
        migrationBuilder.DropTable("ActivatedLicense");
        migrationBuilder.DropTable("AssociatedClient");
        migrationBuilder.DropTable("ClientSetting");
        migrationBuilder.DropTable("CollectSetting");
        migrationBuilder.DropTable("CommandSetting");
        migrationBuilder.DropTable("DashboardSetting");
        migrationBuilder.DropTable("DiscoverySetting");
        migrationBuilder.DropTable("LicenseStatus");
        migrationBuilder.DropTable("MapView");
        migrationBuilder.DropTable("NetworkInterface");
        migrationBuilder.DropTable("Notification");
        migrationBuilder.DropTable("NotificationSetting");
        migrationBuilder.DropTable("ProductLicense");
        migrationBuilder.DropTable("ReferenceConfiguration");
        migrationBuilder.DropTable("Update");
        migrationBuilder.DropTable("WirelessInterface");
        migrationBuilder.DropTable("AlarmSetting");
        migrationBuilder.DropTable("Element");
        migrationBuilder.DropTable("Group");
        migrationBuilder.DropTable("Product");
    }
}
