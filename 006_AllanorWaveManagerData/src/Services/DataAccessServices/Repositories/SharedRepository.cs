/*
 * Gives BaseRepository the shared database context, which does not depend on the client.
 */
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

public class SharedRepository : BaseRepository, ISharedRepository
{
    public SharedRepository(ApplicationContext applicationContext) : base(applicationContext)
    {
    }

    public override WmDbContext GetDbContext()
    {
        // No client id is passed, so every client reaches the same shared database.
        return WmDbContextFactory.GetSharedDbContext();
    }
}
