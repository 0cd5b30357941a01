/*
 * Builds the operational database schema in one step by running the create script generated from a
 * new DefaultOperationalDbContext. Reverses it by dropping twenty tables by name. Up takes its
 * tables from the context's model at run time, while Down's list is fixed in code.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.Default;

[Migration("20250605095139_Operational_InitialCloudDB")]
[DbContext(typeof(DefaultOperationalDbContext))]
public partial class Operational_InitialCloudDB : Migration
{
    /// <summary>
    /// Creates the tables of the context's current model, as the context itself scripts them.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The context is built only to script its model; `using` disposes it when Up returns.
        using var dbContext = new DefaultOperationalDbContext();
        // The script reflects the model as the code defines it when the migration runs, not as of
        // this migration's timestamp.
        migrationBuilder.Sql(dbContext.Database.GenerateCreateScript());
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Order matters: a table referenced by a foreign key can only be dropped after the tables
        // that reference it.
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
