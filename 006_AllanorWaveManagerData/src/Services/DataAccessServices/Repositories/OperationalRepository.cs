/*
 * Gives BaseRepository the operational database context for the client named in the application
 * context.
 */
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

public class OperationalRepository : BaseRepository, IOperationalRepository
{
    public OperationalRepository(ApplicationContext applicationContext) : base(applicationContext)
    {
    }

    public override WmDbContext GetDbContext()
    {
        // The operational database is selected by the associated client id.
        return WmDbContextFactory.GetOperationalDbContext(_applicationContext.AssociatedClientId);
    }
}
