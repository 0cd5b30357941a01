using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.Default;
/// <inheritdoc />
public partial class Operational_InitialCloudDB : Migration {

}
