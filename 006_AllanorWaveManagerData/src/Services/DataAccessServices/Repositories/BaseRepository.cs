/*
 * Generic data access on top of Entity Framework Core, with each concrete repository supplying its
 * context through the abstract GetDbContext. Each public method opens a new context, runs one
 * query or one change followed by SaveChanges, and disposes the context, so the entities it
 * returns are no longer tracked. The Nested variants read every row of the table into memory and
 * filter with a compiled delegate, so predicates that EF cannot turn into SQL still work, at the
 * cost of a full table read. The atomic methods share one context across a list of caller actions
 * inside a transaction run by the provider's execution strategy. The PerformAtomic*Part helpers
 * are meant to be those actions: they only stage changes and leave the save and commit to the
 * transaction runner.
 */
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;



namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories
{
    public abstract class BaseRepository
    {
        protected readonly ApplicationContext _applicationContext;

        public BaseRepository(ApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Every caller disposes the context this returns, so an implementation must hand out a new
        /// instance on each call; a shared instance would already be disposed by the second call.
        /// </summary>
        public abstract WmDbContext GetDbContext();


        public virtual List<T> GetAll<T>() where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                return dbContext.Set<T>().ToList();
            }
        }

        /// <summary>
        /// Each include function is applied to the query in array order, for example q =&gt;
        /// q.Include(x =&gt; x.Lines). With no includes the result is the same as GetAll.
        /// </summary>
        public virtual List<T> IncludeGetAll<T>(params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                IQueryable<T> query = dbContext.Set<T>();

                foreach (var include in includes)
                {
                    query = include(query);
                }

                return query.ToList();
            }
        }

        public virtual T GetById<T>(int id) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Find matches on primary key values and returns null when no row has the key. The
                // context is new, so Find always queries the database. The id must match the key's
                // type and column count, or Find throws.
                return dbContext.Set<T>().Find(id);
            }
        }

        public virtual T GetById<T>(string id) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                return dbContext.Set<T>().Find(id);
            }

        }

        /// <summary>
        /// Like GetById, with the given includes applied; null when no row has this key.
        /// </summary>
        public virtual T IncludeGetById<T>(int id, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class
        {
            string keyName = GetKeyName<T>();
            // EF.Property refers to the key by its mapped name, so the filter still becomes SQL.
            // FirstOrDefault returns null when nothing matches. This goes through IncludeWhere,
            // which is not virtual.
            return IncludeWhere<T>(e => EF.Property<int>(e, keyName) == id, includes).FirstOrDefault();
        }

        public virtual T IncludeGetById<T>(string id, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class
        {
            string keyName = GetKeyName<T>();
            return IncludeWhere<T>(e => EF.Property<string>(e, keyName) == id, includes).FirstOrDefault();
        }

        private string GetKeyName<T>() where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Only the first key property is used, so for a composite key the filter checks
                // only its first column. If T is not mapped, FindEntityType returns null and the
                // following call throws. For an entity keyed on Id this returns "Id".
                return dbContext.Model.FindEntityType(typeof(T))!.FindPrimaryKey()!.Properties[0].Name;
            }
        }

        public virtual List<T> Where<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // The predicate is translated to SQL, and an empty list comes back when no row
                // matches.
                return dbContext.Set<T>().Where(exp)?.ToList() ?? new List<T>();
            }
        }
        public virtual List<T> NestedWhere<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // AsEnumerable switches to in-memory evaluation, so every row is loaded before the
                // compiled predicate runs.
                return dbContext.Set<T>().AsEnumerable().Where(exp.Compile())?.ToList() ?? new List<T>();
            }
        }

        public List<T> IncludeWhere<T>(Expression<Func<T, bool>> exp, params Func<IQueryable<T>, IQueryable<T>>[] includes) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                IQueryable<T> query = dbContext.Set<T>();

                foreach (var include in includes)
                {
                    query = include(query);
                }

                // The includes are applied before the filter, and the filter still runs in SQL.
                return query.Where(exp).ToList();
            }
        }

        public virtual bool Any<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                return dbContext.Set<T>().Any(exp);
            }
        }

        public virtual bool NestedAny<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Reads rows in turn until the compiled predicate first returns true, so every row
                // is read when none matches.
                return dbContext.Set<T>().AsEnumerable().Any(exp.Compile());
            }
        }

        public virtual int Count<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                return dbContext.Set<T>().Count(exp);
            }
        }

        public virtual int NestedCount<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Always loads every row, because each one must be tested in memory.
                return dbContext.Set<T>().AsEnumerable().Count(exp.Compile());
            }
        }
        /// <summary>
        /// Estimates the byte size of the matching rows as the row count times the context's
        /// average row size. For example, 120 rows at 85.5 bytes each gives 10260.
        /// </summary>
        public virtual int WhereSize_B<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                int note = dbContext.Set<T>().Count(exp);
                double avgByteSize = dbContext.GetAverageTableRowSize_B<T>();
                return (int)Math.Round(note * avgByteSize);
            }
        }

        public virtual T Insert<T>(T entity) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // After SaveChanges, any store-generated key is set on the returned entity.
                var res = dbContext.Set<T>().Add(entity).Entity;
                dbContext.SaveChanges();
                return res;
            }
        }

        public virtual void InsertRange<T>(IEnumerable<T> entities) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                dbContext.Set<T>().AddRange(entities);
                dbContext.SaveChanges();
            }
        }

        public virtual void Update<T>(T entity) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Update attaches the entity graph and marks it for writing, so all mapped columns
                // are sent, not only the changed ones.
                dbContext.Set<T>().Update(entity);
                dbContext.SaveChanges();
            }
        }
        public virtual void UpdateRange<T>(IEnumerable<T> entities) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                dbContext.Set<T>().UpdateRange(entities);
                dbContext.SaveChanges();
            }
        }

        public virtual void Delete<T>(T entity) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Remove attaches a detached entity first, so the caller can pass an instance
                // loaded by a different context.
                dbContext.Set<T>().Remove(entity);
                dbContext.SaveChanges();
            }
        }
        public virtual void DeleteRange<T>(IEnumerable<T> entities) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                dbContext.Set<T>().RemoveRange(entities);
                dbContext.SaveChanges();
            }
        }

        public virtual void DeleteWhere<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // ExecuteDelete sends one DELETE statement straight to the database. It loads no
                // entities, uses no change tracking and needs no SaveChanges.
                dbContext.Set<T>().Where(exp).ExecuteDelete();
            }
        }

        public virtual void NestedDeleteWhere<T>(Expression<Func<T, bool>> exp) where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // The sequence is lazy. It is only enumerated inside DeleteRange, which opens a
                // second context, so rows stream through this outer context while the inner one
                // stages and saves their removal.
                IEnumerable<T>? entities = dbContext.Set<T>().AsEnumerable().Where(exp.Compile());
                DeleteRange(entities);
            }
        }

        public virtual void DeleteAll<T>() where T : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Sends one DELETE for the whole table, with no WHERE clause.
                dbContext.Set<T>().ExecuteDelete();
            }
        }

        public virtual List<TEntity> Include<TEntity, TProperty>(Expression<Func<TEntity, TProperty>> navigationPropertyPath) where TEntity : class
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                return dbContext.Set<TEntity>().Include(navigationPropertyPath).ToList();
            }

        }

        // Atomic operations


        public virtual bool PerformAtomicOperations(List<Action<WmDbContext>> operations)
        {
            using (WmDbContext dbContext = GetDbContext())
            {
                // Providers with retrying strategies accept a user transaction only when it runs
                // inside the strategy's Execute. The strategy may then replay the whole delegate,
                // transaction included, after a transient failure.
                var strategy = dbContext.Database.CreateExecutionStrategy();

                try
                {
                    return strategy.Execute(() =>
                    {
                        using (var transaction = dbContext.Database.BeginTransaction())
                        {
                            try
                            {
                                foreach (var operation in operations)
                                {
                                    // The operations only stage changes on the shared context.
                                    // Nothing reaches the database until the single SaveChanges
                                    // below, so the list's order affects only the order of
                                    // staging.
                                    operation(dbContext);
                                }

                                dbContext.SaveChanges();

                                // The commit comes after SaveChanges, so the staged writes either
                                // all persist or none do.
                                transaction.Commit();

                                return true;
                            }
                            catch (Exception)
                            {
                                // Rethrown after rollback so a retrying strategy can replay the
                                // unit on a transient failure.
                                transaction.Rollback();
                                throw;
                            }
                        }

                    });
                }
                catch (Exception)
                {
                    // Any exception from an operation, the save or the commit that the strategy
                    // does not retry, or retries in vain, is swallowed; callers learn of failure
                    // only through the false result, not the cause.
                    return false;
                }
            }


        }



        /// <summary>
        /// This and the helpers below only stage on the context they are given. They are meant to
        /// be wrapped as list entries, for example ctx =&gt; PerformAtomicInsertionPart(ctx,
        /// order).
        /// </summary>
        public virtual void PerformAtomicInsertionPart<T>(WmDbContext dbContext, T entity) where T : class
        {
            dbContext.Set<T>().Add(entity);

        }
        public virtual void PerformAtomicRangeInsertionPart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class
        {
            dbContext.Set<T>().AddRange(entities);
        }

        public virtual void PerformAtomicUpdatePart<T>(WmDbContext dbContext, T entity) where T : class
        {
            dbContext.Set<T>().Update(entity);
        }
        public virtual void PerformAtomicRangeUpdatePart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class
        {
            // Like Update, this attaches each entity and marks every column for writing. The write
            // happens when the atomic runner saves.
            dbContext.Set<T>().UpdateRange(entities);

        }

        public virtual void PerformAtomicDeletionPart<T>(WmDbContext dbContext, T entity) where T : class
        {
            dbContext.Set<T>().Remove(entity);

        }
        public virtual void PerformAtomicRangeDeletionPart<T>(WmDbContext dbContext, IEnumerable<T> entities) where T : class
        {
            // Removal is only staged here; the delete rows are written when the atomic runner
            // saves, and rolled back with the rest if any later step fails.
            dbContext.Set<T>().RemoveRange(entities);

        }

        /// <summary>
        /// Async twin of PerformAtomicOperations. The operations are awaited one at a time in list
        /// order on the same context, then saved once and committed.
        /// </summary>
        public virtual async Task<bool> PerformAtomicOperationsAsync(List<Func<WmDbContext, Task>> operations)
        {
            await using var dbContext = GetDbContext();
            var strategy = dbContext.Database.CreateExecutionStrategy();

            try
            {
                return await strategy.ExecuteAsync(async () =>
                {
                    await using var transaction = await dbContext.Database.BeginTransactionAsync();

                    try
                    {
                        foreach (var operation in operations)
                        {
                            await operation(dbContext);
                        }

                        await dbContext.SaveChangesAsync();
                        await transaction.CommitAsync();

                        return true;
                    }
                    catch (Exception)
                    {
                        // Rolls back, then rethrows so the strategy can decide whether to replay
                        // the unit.
                        await transaction.RollbackAsync();

                        throw;
                    }

                });
            }
            catch (Exception)
            {
                // As in the synchronous version, the cause is dropped and the failure is reported
                // only as false.
                return false;
            }

        }


        public virtual async Task PerformAtomicInsertionPartAsync<T>(WmDbContext dbContext, T entity) where T : class
        {
            // AddAsync only stages the entity; its async path matters only for value generators
            // that access the database. The save is left to PerformAtomicOperationsAsync.
            await dbContext.Set<T>().AddAsync(entity);

        }
    }
}
