/*
 * Defines a PostgreSQL schema migration for the operational database context, with all its work in
 * the rollback direction. The forward step changes nothing. Down undoes the deployment-data schema
 * in dependency order. First it drops foreign keys, then it drops tables, indexes and columns. It
 * then restores the older column shapes and re-creates two foreign keys. Each step depends on the
 * one before it, so the order of calls matters when editing.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql
{
    /// <inheritdoc />
    [DbContext(typeof(PostgreSqlOperationalDbContext))]
    [Migration("20260630150625_Operational_AddMassiveDeploymentData")]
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
            // Foreign keys come off first because PostgreSQL refuses to drop a table or column
            // that a constraint still points at. Firmware and GroupAssignment are dropped below,
            // and FirmwareId and GroupAssignmentId are removed from Group and Update.
            migrationBuilder.DropForeignKey(
                name: "FK_Group_Firmware_FirmwareId",
                table: "Group");

            migrationBuilder.DropForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group");

            // The name must match the stored constraint exactly, including the trailing ~, which
            // marks where the identifier was shortened to fit PostgreSQL's 63-character limit.
            migrationBuilder.DropForeignKey(
                name: "FK_Group_ReferenceConfiguration_ReferenceConfigurationTemplate~",
                table: "Group");

            // This key is removed and not re-created below, so after rollback ProductLicense.Id no
            // longer references Product.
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

            // Safe to drop only now that every foreign key pointing at these tables has been
            // removed above.
            migrationBuilder.DropTable(
                name: "Firmware");

            migrationBuilder.DropTable(
                name: "GroupAssignment");

            migrationBuilder.DropTable(
                name: "TemporaryFile");

            migrationBuilder.DropTable(
                name: "PendingProduct");

            // These indexes cover columns dropped further down, so they are removed explicitly
            // before those columns.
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

            // Removing these columns discards their data, so a later Up cannot bring the values
            // back.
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

            migrationBuilder.DropColumn(
                name: "PendingLicenseRequest",
                table: "ProductLicense");

            migrationBuilder.DropColumn(
                name: "FirmwareId",
                table: "Group");

            migrationBuilder.DropColumn(
                name: "ReferenceConfigurationTemplateId",
                table: "Group");

            // Loosening ProductCode to nullable lets rows exist without a product code again.
            migrationBuilder.AlterColumn<int>(
                name: "ProductCode",
                table: "ReferenceConfiguration",
                type: "integer",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            // A NOT NULL column added to a table that may already hold rows needs a default, so
            // each existing row gets an empty string.
            migrationBuilder.AddColumn<string>(
                name: "ProductModel",
                table: "ReferenceConfiguration",
                type: "character varying(50)",
                maxLength: 50,
                nullable: false,
                defaultValue: "");

            // Existing groups get an empty ProductIds text, the same NOT NULL default pattern as
            // ProductModel.
            migrationBuilder.AddColumn<string>(
                name: "ProductIds",
                table: "Group",
                type: "text",
                nullable: false,
                defaultValue: "");

            // Existing groups get Type 0.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "Group",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The self-reference from child group to parent is re-created with no onDelete
            // argument, so it takes MigrationBuilder's default of NoAction. Deleting a group that
            // still has children is therefore rejected.
            migrationBuilder.AddForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group",
                column: "ParentId",
                principalTable: "Group",
                principalColumn: "Id");

            // Re-created with Cascade, so deleting a Product also deletes its
            // ReferenceConfiguration rows.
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
