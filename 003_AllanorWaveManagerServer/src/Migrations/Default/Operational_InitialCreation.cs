/*
 * Defines the EF Core schema migration that creates the Operational table. Its columns hold
 * server-wide operating settings: ping timeouts for each background task, user interface colours
 * and display limits, and reminder thresholds. They also hold mail settings, alarm switches, and
 * the names, types and visibility flags of barrier inputs and outputs. Up builds the whole table
 * in one CreateTable call, and Down removes it with DropTable, so applying Up and then Down leaves
 * the schema as it was but loses any rows stored in between. Column types follow SQLite storage
 * classes: strings are TEXT, and both int and bool are INTEGER. The EF Core migrations runner
 * invokes Up and Down; nothing in this file calls them itself.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Allanor.WaveManager.Server.Migrations.Default
{
    /// <inheritdoc />
    public partial class Operational_InitialCreation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every string column is nullable, while every int and bool column is NOT NULL. A row
            // insert must therefore supply each numeric and boolean setting, but any text setting
            // may be left as NULL. Booleans sit in INTEGER columns, which the SQLite provider
            // writes as 0 or 1. The I/O columns are not symmetric: there are name and visibility
            // columns for InE01–InE08 and Out01–Out08, but type columns only for InE01–InE08. That
            // gives 16 name columns, 8 type columns and 16 visibility columns.
            migrationBuilder.CreateTable(
                name: "Operational",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    WaveServerDNS = table.Column<string>(type: "TEXT", nullable: true),
                    WebClientMultipleAccessEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_SetLed = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_MonitoringIO = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_DiscoverController = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_RefreshOutputState = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_MonitoringProductCounter = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_MonitoringLifeCounter = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_DiscoverBarrier = table.Column<int>(type: "INTEGER", nullable: false),
                    TimeoutPingInSecond_WebClientSession = table.Column<int>(type: "INTEGER", nullable: false),
                    GraphicalInterface_ColorBackground = table.Column<string>(type: "TEXT", nullable: true),
                    GraphicalInterface_ColorLabel = table.Column<string>(type: "TEXT", nullable: true),
                    GraphicalInterface_ColorOpenAetgump = table.Column<string>(type: "TEXT", nullable: true),
                    GraphicalInterface_ColorCloseAetgump = table.Column<string>(type: "TEXT", nullable: true),
                    GraphicalInterface_ColorInterlocking = table.Column<string>(type: "TEXT", nullable: true),
                    GraphicalInterface_BarrierStatusDisplayLoop = table.Column<int>(type: "INTEGER", nullable: false),
                    GraphicalInterface_MaxIoSessionLog_D = table.Column<int>(type: "INTEGER", nullable: false),
                    GraphicalInterface_OpenIoOnLogging = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReminderDeliveredProductNumberUse_U_Threshold = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderDeliveredProductNumberUse_U = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderDeliveredProductNumberUse_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReminderDeliveredLifeNumberUse_U_Threshold = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderDeliveredLifeNumberUse_U = table.Column<int>(type: "INTEGER", nullable: false),
                    ReminderDeliveredLifeNumberUse_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Communication_SmtpServer = table.Column<string>(type: "TEXT", nullable: true),
                    Communication_Sender = table.Column<string>(type: "TEXT", nullable: true),
                    Communication_Recipient = table.Column<string>(type: "TEXT", nullable: true),
                    Security_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AlarmAccessControlList_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AlarmOutletControlList_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AlarmCardErrorStatus_Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ErrorSDCard = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE01 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE02 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE03 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE04 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE05 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE06 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE07 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_InE08 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out01 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out02 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out03 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out04 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out05 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out06 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out07 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOName_Out08 = table.Column<string>(type: "TEXT", nullable: true),
                    BarrierExternalIOType_InE01 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE02 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE03 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE04 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE05 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE06 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE07 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOType_InE08 = table.Column<int>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE01 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE02 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE03 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE04 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE05 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE06 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE07 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_InE08 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out01 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out02 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out03 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out04 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out05 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out06 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out07 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BarrierExternalIOVisibility_Out08 = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on Id is the only constraint, so the database enforces no
                    // uniqueness, range or check rules on the settings themselves. A zero or
                    // negative timeout, for example, is stored as given. Together with the
                    // Sqlite:Autoincrement annotation on Id, SQLite gives each new row a key
                    // larger than any used before, so Ids of deleted rows are never handed out
                    // again.
                    table.PrimaryKey("PK_Operational", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // DropTable removes the table together with every row in it. Reverting this migration
            // discards all stored operational settings, and nothing here copies them elsewhere
            // first.
            migrationBuilder.DropTable(
                name: "Operational");
        }
    }
}
