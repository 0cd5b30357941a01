/*
 * Reads, inserts and deletes big-data models through the big-data context of the current client.
 * Every method except PerformAtomicRangeDeletionPartAsync opens its own context and disposes it on
 * return. Bulk inserts and deletes are split into batches of BIG_DATA_OPERATION_BATCH rows.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

public class BigDataRepository : BaseRepository, IBigDataRepository
{

    public BigDataRepository(ApplicationContext applicationContext) : base(applicationContext)
    {
    }

    public override WmDbContext GetDbContext()
    {
        // The database is picked by the client id held in the application context.
        return WmDbContextFactory.GetBigDataDbContext(_applicationContext.AssociatedClientId);
    }
        
    /// <summary>
    /// Upper bound on the rows handled per insert save or per delete statement.
    /// </summary>
    public const int BIG_DATA_OPERATION_BATCH = 5000;

    public async Task<List<T>> WhereAsync<T>(Expression<Func<T, bool>> exp) where T : BaseBigDataModel
    {
        using WmDbContext dbContext = GetDbContext();

        // The rows are read without tracking because the context is disposed as soon as the method
        // returns.
        var result = await dbContext.Set<T>().AsNoTracking().Where(exp).ToListAsync();
        return result;
    }

    public async Task<bool> AnyAsync<T>(Expression<Func<T, bool>> predicate) where T : BaseBigDataModel
    {
        using var dbContext = GetDbContext();

        return await dbContext.Set<T>().AsNoTracking().AnyAsync(predicate);
    }

    public async Task InsertRangeAsync<T>(IEnumerable<T> entities) where T : BaseBigDataModel
    {
        using var dbContext = GetDbContext();

        // For example, 12,000 entities are saved as chunks of 5000, 5000 and 2000. Each chunk is
        // committed by its own save, so a failure partway leaves the earlier chunks stored.
        foreach (var insertResultChunk in entities.Chunk(BIG_DATA_OPERATION_BATCH))
        {
            await dbContext.Set<T>().AddRangeAsync(insertResultChunk);
            await dbContext.SaveChangesAsync();
            // Detaching the saved entities keeps the change tracker from growing across chunks.
            dbContext.ChangeTracker.Clear();
        }
    }

    public async Task DeleteWhereAsync<T>(Expression<Func<T, bool>> predicate) where T : BaseBigDataModel
    {
        using var dbContext = GetDbContext();
            
        // Each pass deletes at most 5000 matching rows directly in the database. The loop ends on
        // the first pass that removes none.
        while (await dbContext.Set<T>().Where(predicate).Take(BIG_DATA_OPERATION_BATCH).ExecuteDeleteAsync() != 0)
            ;
    }

    /// <summary>
    /// Runs on the caller's context and does not dispose it.
    /// </summary>
    public async Task PerformAtomicRangeDeletionPartAsync<T>(WmDbContext dbContext, IEnumerable<long> entityIds) where T : BaseBigDataModel
    {
        foreach (var idList in entityIds.Chunk(BIG_DATA_OPERATION_BATCH))
        {
            // Each chunk of up to 5000 ids becomes one delete statement filtered on those ids.
            await dbContext.Set<T>().Where(model => idList.Contains(model.Id)).ExecuteDeleteAsync();
        }
    }

    public async Task<List<TKey>> GetAllDistinctAttributeValuesAsync<T, TKey>(Expression<Func<T, TKey>> selector) where T : BaseBigDataModel
    {
        using var dbContext = GetDbContext();

        return await dbContext.Set<T>().AsNoTracking().Select(selector).Distinct().ToListAsync();
    }
}
