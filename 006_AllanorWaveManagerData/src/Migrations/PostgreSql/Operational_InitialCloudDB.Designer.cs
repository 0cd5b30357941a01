using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql
{
    [DbContext(typeof(PostgreSqlOperationalDbContext))]
    [Migration("20240913152805_Operational_InitialCloudDB")]
    public partial class Operational_InitialCloudDB : Migration
    {
    }
}
