using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.MsSql
{
    public partial class Operational_InitialCloudDB : Migration
    {
    }
}
