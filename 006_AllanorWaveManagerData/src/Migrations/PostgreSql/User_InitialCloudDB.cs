using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql;

[DbContext(typeof(PostgreSqlUserDbContext))]
[Migration("20240913152800_User_InitialCloudDB")]
public partial class User_InitialCloudDB : Migration
{
    /// <summary>
    /// Creates the tables of the context's current model, as the context itself scripts them.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        using var dbContext = new PostgreSqlUserDbContext();
        migrationBuilder.Sql(dbContext.Database.GenerateCreateScript());
    }
}
