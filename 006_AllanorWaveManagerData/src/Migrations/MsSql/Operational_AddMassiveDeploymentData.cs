/*
 * Defines an Entity Framework Core migration for the SQL Server operational context; its upgrade
 * step does nothing, and its downgrade step returns the schema to its earlier shape. Down works in
 * dependency order: it removes foreign keys, then four tables, then indexes, then columns, and
 * only then puts back the older columns and two foreign keys. Running Down discards the data in
 * every dropped table and column, and nothing here copies that data elsewhere.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.MsSql
{
    /// <inheritdoc />
    [DbContext(typeof(MsSqlOperationalDbContext))]
    [Migration("20260630150809_Operational_AddMassiveDeploymentData")]
    public partial class Operational_AddMassiveDeploymentData : Migration
    {

        /// <summary>
        /// Nothing to add: the initial migration already creates the current model, these tables included.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys go first because SQL Server will not drop a column that a
            // constraint uses, or a table that a constraint references.
            migrationBuilder.DropForeignKey(
                name: "FK_Group_Firmware_FirmwareId",
                table: "Group");

            migrationBuilder.DropForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group");

            migrationBuilder.DropForeignKey(
                name: "FK_Group_ReferenceConfiguration_ReferenceConfigurationTemplateId",
                table: "Group");

            // The ProductLicense key is dropped here and is not added again further down, so after
            // Down that table has no link to Product.
            migrationBuilder.DropForeignKey(
                name: "FK_ProductLicense_Product_Id",
                table: "ProductLicense");

            migrationBuilder.DropForeignKey(
                name: "FK_ReferenceConfiguration_Product_ProductId",
                table: "ReferenceConfiguration");

            migrationBuilder.DropForeignKey(
                name: "FK_Update_GroupAssignment_GroupAssignmentId",
                table: "Update");

            migrationBuilder.DropForeignKey(
                name: "FK_Update_Update_RequiredUpdateId",
                table: "Update");

            // The tables can be dropped only now, once the Group and Update keys that pointed at
            // Firmware and GroupAssignment are gone.
            migrationBuilder.DropTable(
                name: "Firmware");

            migrationBuilder.DropTable(
                name: "GroupAssignment");

            migrationBuilder.DropTable(
                name: "TemporaryFile");

            migrationBuilder.DropTable(
                name: "PendingProduct");

            // Each index is dropped before its column, because SQL Server refuses to drop a column
            // that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_Update_GroupAssignmentId",
                table: "Update");

            migrationBuilder.DropIndex(
                name: "IX_Update_RequiredUpdateId",
                table: "Update");

            migrationBuilder.DropIndex(
                name: "IX_Group_FirmwareId",
                table: "Group");

            migrationBuilder.DropIndex(
                name: "IX_Group_ReferenceConfigurationTemplateId",
                table: "Group");

            // Three columns come off Update: the configuration data, the GroupAssignment link, and
            // the self-reference that the earlier key and index rested on.
            migrationBuilder.DropColumn(
                name: "ConfigurationTemplateUpdate_Data",
                table: "Update");

            migrationBuilder.DropColumn(
                name: "GroupAssignmentId",
                table: "Update");

            migrationBuilder.DropColumn(
                name: "RequiredUpdateId",
                table: "Update");

            migrationBuilder.DropColumn(
                name: "CompatibleProductCodes",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "CustomizableData",
                table: "ReferenceConfiguration");

            // The Discriminator column goes together with the other ReferenceConfiguration
            // columns, which leaves one row shape for that table.
            migrationBuilder.DropColumn(
                name: "Discriminator",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "FirmwareVersion",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "Hash",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "Name",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "ReferenceConfiguration");

            migrationBuilder.DropColumn(
                name: "Version",
                table: "ReferenceConfiguration");

            // Only the PendingLicenseRequest column is removed from ProductLicense; its other
            // columns stay as they are.
            migrationBuilder.DropColumn(
                name: "PendingLicenseRequest",
                table: "ProductLicense");

            migrationBuilder.DropColumn(
                name: "FirmwareId",
                table: "Group");

            migrationBuilder.DropColumn(
                name: "ReferenceConfigurationTemplateId",
                table: "Group");

            // This makes ProductCode nullable again, and existing rows keep their values because
            // only the null rule changes.
            migrationBuilder.AlterColumn<int>(
                name: "ProductCode",
                table: "ReferenceConfiguration",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // The column is NOT NULL, so the given default fills every existing row while the
            // column is added.
            migrationBuilder.AddColumn<string>(
                name: "ProductModel",
                table: "ReferenceConfiguration",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: false,
                defaultValue: "");

            // ProductIds is added as NOT NULL with a default, so Group rows that already exist
            // receive that default instead of failing the constraint.
            migrationBuilder.AddColumn<string>(
                name: "ProductIds",
                table: "Group",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Every existing Group row gets Type 0, because the column cannot be left null.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "Group",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // No onDelete is passed, so EF Core creates this self-reference with no action, and a
            // parent Group that still has children cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group",
                column: "ParentId",
                principalTable: "Group",
                principalColumn: "Id");

            // With Cascade, deleting a Product also deletes its ReferenceConfiguration rows.
            migrationBuilder.AddForeignKey(
                name: "FK_ReferenceConfiguration_Product_ProductId",
                table: "ReferenceConfiguration",
                column: "ProductId",
                principalTable: "Product",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
