/*
 * Gives BaseRepository the user database context, which does not depend on the client.
 */
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

public class UserRepository : BaseRepository, IUserRepository
{
    public UserRepository(ApplicationContext applicationContext) : base(applicationContext)
    {
    }

    public override WmDbContext GetDbContext()
    {
        // No client id is passed, so every client reaches the same user database.
        return WmDbContextFactory.GetUserDbContext();
    }
}
