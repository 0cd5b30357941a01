using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts;

#nullable disable

namespace Allanor.WaveManager.Server.Migrations.PostgreSql
{
    [DbContext(typeof(PostgreSqlOperationalDbContext))]
    [Migration("20240513161322_Operational_InitialPostgreSqlDB")]
    public partial class Operational_InitialPostgreSqlDB : Migration
    {
    }
}
