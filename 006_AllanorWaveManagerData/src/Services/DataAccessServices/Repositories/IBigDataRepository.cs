/*
 * Declares the bulk-data operations. Each is generic over a BaseBigDataModel entity, and most take
 * LINQ expressions that the query provider translates.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

/// <summary>
/// Repository over the per-tenant bulk measurement database.
/// </summary>
public interface IBigDataRepository : IWmRepository
{
    Task<List<T>> WhereAsync<T>(Expression<Func<T, bool>> exp) where T : BaseBigDataModel;
    Task<bool> AnyAsync<T>(Expression<Func<T, bool>> predicate) where T : BaseBigDataModel;
    Task InsertRangeAsync<T>(IEnumerable<T> entities) where T : BaseBigDataModel;
    Task DeleteWhereAsync<T>(Expression<Func<T, bool>> predicate) where T : BaseBigDataModel;
    /// <summary>
    /// Unlike the other members, this one works on a context the caller passes in, together with
    /// the ids of the entities this part removes.
    /// </summary>
    Task PerformAtomicRangeDeletionPartAsync<T>(WmDbContext dbContext, IEnumerable<long> entityIds) where T : BaseBigDataModel;
    /// <summary>
    /// Returns the distinct values the selector projects across the rows of T.
    /// </summary>
    Task<List<TKey>> GetAllDistinctAttributeValuesAsync<T, TKey>(Expression<Func<T, TKey>> selector) where T : BaseBigDataModel;
}
