/*
 * Declares the generic repository contract that the business layer uses for reads, writes and
 * multi-step work against the WmDbContext database. Every method is generic over any
 * reference-type entity. Key lookups come in int and string forms, and the Include-prefixed
 * variants also take query-shaping functions. The atomic methods take a list of delegates that
 * each receive a WmDbContext, and the PerformAtomic...Part methods take that context as an
 * argument, so they can be called from inside those delegates.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories
{
    /// <summary>
    /// Generic data access over any entity class of one database, used by the business layer.
    /// </summary>
    public interface IWmRepository
    {
        /// <summary>
        /// Returns the context itself, so callers can reach it outside the generic methods.
        /// </summary>
        WmDbContext GetDbContext();
        List<T> GetAll<T>() where T : class;
        /// <summary>
        /// Each include is a function from IQueryable&lt;T&gt; to IQueryable&lt;T&gt;, so callers
        /// can pass any number of query steps, or none.
        /// </summary>
        List<T> IncludeGetAll<T>(params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class;
        T GetById<T>(int id) where T : class;
        T GetById<T>(string id) where T : class;
        T IncludeGetById<T>(int id, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class;
        T IncludeGetById<T>(string id, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class;
        List<T> Where<T>(Expression<Func<T, bool>> exp) where T : class;
        List<T> NestedWhere<T>(Expression<Func<T, bool>> exp) where T : class;
        List<T> IncludeWhere<T>(Expression<Func<T, bool>> exp, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class;
        bool Any<T>(Expression<Func<T, bool>> exp) where T : class;
        bool NestedAny<T>(Expression<Func<T, bool>> exp) where T : class;
        int Count<T>(Expression<Func<T, bool>> exp) where T : class;
        int NestedCount<T>(Expression<Func<T, bool>> exp) where T : class;
        int WhereSize_B<T>(Expression<Func<T, bool>> exp) where T : class;
        T Insert<T>(T entity) where T : class;
        void InsertRange<T>(IEnumerable<T> entities) where T : class;
        void Update<T>(T entity) where T : class;
        void UpdateRange<T>(IEnumerable<T> entities) where T : class;
        void Delete<T>(T entity) where T : class;
        void DeleteRange<T>(IEnumerable<T> entities) where T : class;
        void DeleteWhere<T>(Expression<Func<T, bool>> exp) where T : class;
        void NestedDeleteWhere<T>(Expression<Func<T, bool>> exp) where T : class;
        void DeleteAll<T>() where T : class;
        List<TEntity> Include<TEntity, TProperty>(Expression<Func<TEntity, TProperty>> navigationPropertyPath) where TEntity : class;
        /// <summary>
        /// Each step is an Action that is handed a WmDbContext, and the Part methods below match
        /// that shape.
        /// </summary>
        bool PerformAtomicOperations(List<Action<WmDbContext>> operations);
        void PerformAtomicInsertionPart<T>(WmDbContext dbContext, T entity) where T : class;
        void PerformAtomicRangeInsertionPart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class;
        void PerformAtomicUpdatePart<T>(WmDbContext dbContext, T entity) where T : class;
        void PerformAtomicRangeUpdatePart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class;
        void PerformAtomicDeletionPart<T>(WmDbContext dbContext, T entity) where T : class;
        void PerformAtomicRangeDeletionPart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class;
        /// <summary>
        /// In the async counterpart each step is a Func that returns a Task, and insertion is the
        /// only async Part method declared here.
        /// </summary>
        Task<bool> PerformAtomicOperationsAsync(List<Func<WmDbContext, Task>> operations);
        Task PerformAtomicInsertionPartAsync<T>(WmDbContext dbContext, T entity) where T : class;
    }
}
