#nullable disable

using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Allanor.WaveManager.Data.Migrations.PostgreSql;

[DbContext(typeof(PostgreSqlBigDataDbContext))]
[Migration("20240913152819_BigData_InitialCloudDB")]
public partial class BigData_InitialCloudDB : Migration
{
}
