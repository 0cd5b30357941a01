using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;


#nullable disable

namespace Allanor.WaveManager.Data.Migrations.PostgreSql
{
    [DbContext(typeof(PostgreSqlOperationalDbContext))]
    [Migration("20260630150625_Operational_AddMassiveDeploymentData")]
    public partial class Operational_AddMassiveDeploymentData : Migration
    {
    }
}
