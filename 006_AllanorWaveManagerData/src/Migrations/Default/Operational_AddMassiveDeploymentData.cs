/*
 * Defines a schema migration whose forward step changes nothing and whose reverse step rolls the
 * operational tables back to an earlier shape. Down first removes foreign keys, then drops the
 * Firmware, GroupAssignment, TemporaryFile and PendingProduct tables, then removes indexes and
 * columns on Update, ReferenceConfiguration, ProductLicense and Group. After that it restores the
 * earlier ProductCode nullability and the ProductModel, ProductIds and Group Type columns, and
 * finally re-creates two foreign keys. The steps run in the order written, so each constraint is
 * removed before the tables and columns it touches.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.Default
{
    /// <inheritdoc />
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
            // The foreign keys come off before anything else, since a table or column still tied
            // to a constraint cannot be dropped cleanly. Two of them, Group to Group and
            // ReferenceConfiguration to Product, are added back at the end of this method.
            migrationBuilder.DropForeignKey(
                name: "FK_Group_Firmware_FirmwareId",
                table: "Group");

            migrationBuilder.DropForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group");

            migrationBuilder.DropForeignKey(
                name: "FK_Group_ReferenceConfiguration_ReferenceConfigurationTemplateId",
                table: "Group");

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

            // With the constraints gone, these four tables can be dropped. Any rows they hold are
            // lost, and the empty Up does not recreate them.
            migrationBuilder.DropTable(
                name: "Firmware");

            migrationBuilder.DropTable(
                name: "GroupAssignment");

            migrationBuilder.DropTable(
                name: "TemporaryFile");

            migrationBuilder.DropTable(
                name: "PendingProduct");

            // The indexes on columns about to be dropped are removed first, so that the column
            // drops do not run into them.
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

            // Dropping these columns discards their values. Update rows lose their group
            // assignment and required-update links, and the later removal of Discriminator and the
            // template fields leaves ReferenceConfiguration with one shape for every row.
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

            // ProductCode goes back to accepting null, while its existing values are kept.
            migrationBuilder.AlterColumn<int>(
                name: "ProductCode",
                table: "ReferenceConfiguration",
                type: "INTEGER",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "INTEGER");

            // Because ProductModel is not nullable, existing rows are filled with the given
            // default value. New values are limited to 50 characters.
            migrationBuilder.AddColumn<string>(
                name: "ProductModel",
                table: "ReferenceConfiguration",
                type: "TEXT",
                maxLength: 50,
                nullable: false,
                defaultValue: "");

            // ProductIds is likewise not nullable, so every existing group receives the default
            // value.
            migrationBuilder.AddColumn<string>(
                name: "ProductIds",
                table: "Group",
                type: "TEXT",
                nullable: false,
                defaultValue: "");

            // Every existing group gets Type 0, because the column cannot be null.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "Group",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // No onDelete is given here, so the builder's default referential action applies
            // rather than a cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_Group_Group_ParentId",
                table: "Group",
                column: "ParentId",
                principalTable: "Group",
                principalColumn: "Id");

            // With Cascade, deleting a Product row also deletes the reference configurations that
            // point to it.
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
