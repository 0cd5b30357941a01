/*
 * Creates database contexts whose class is picked by name at run time from the configured database
 * engine. When lookup or construction fails, it falls back to fixed default context classes. The
 * engine name is read once from launch settings and cached in a static field under a lock, and
 * every public method loads it before use. Client-related contexts are constructed with a database
 * identifier, global ones with no arguments.
 */
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using System.Reflection;

namespace Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts
{
    public class WmDbContextFactory
    {
        static object WmDbContextFactoryLocker = new object();

        /// <summary>
        /// Stays null until the first load. If launch settings return null, the next call reads
        /// them again.
        /// </summary>
        static string? _databaseEngine = null;

        public static void LoadDatabaseEngine()
        {
            lock (WmDbContextFactoryLocker)
            {
                if (_databaseEngine == null)
                    _databaseEngine = LaunchSettingService.GetDatabaseEngine();
            }
        }

        /// <summary>
        /// The type name is the format filled with the engine name, looked up in this assembly's
        /// DbContexts namespace. For example, format "{0}Ctx" with engine "E" looks for
        /// DbContexts.ECtx. Type.GetType returns null rather than throwing for a name it cannot
        /// find, so the result can be null. The catch path returns the operational default type
        /// whatever the format.
        /// </summary>
        public static Type GetDbContextType(string dbContextFormat)
        {
            LoadDatabaseEngine();
            Type? dbContextType = null;
            try
            {
                dbContextType = Type.GetType($"Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts.{string.Format(dbContextFormat, _databaseEngine!)}, {Assembly.GetExecutingAssembly().GetName().Name!}");
            }
            catch (Exception ex)
            {
                dbContextType = typeof(DefaultOperationalDbContext);
                Console.WriteLine("Cannot find the " + string.Format(dbContextFormat, _databaseEngine!) + ", error :" + ex.Message);
            }
            return dbContextType!;
        }

        public static WmDbContext? GetGlobalDbContext(string dbContextFormat)
        {
            LoadDatabaseEngine();
            WmDbContext? wmDbContext = null;

            try
            {
                // A null type, or a type without a public parameterless constructor, makes
                // CreateInstance throw, which is caught and turned into null. A type not deriving
                // from WmDbContext also gives null through the as cast.
                wmDbContext = Activator.CreateInstance(GetDbContextType(dbContextFormat)) as WmDbContext;
            }
            catch (Exception ex)
            {
                wmDbContext = null;
                Console.WriteLine("Cannot instanciate the " + string.Format(dbContextFormat, _databaseEngine!) + ", error :" + ex.Message);
            }
            return wmDbContext;
        }

        public static WmDbContext? GetClientRelatedDbContext(string dbContextFormat, string databaseIdentifier)
        {
            LoadDatabaseEngine();
            WmDbContext? wmDbContext = null;

            try
            {
                // Needs a constructor taking one string, and the identifier is passed as its only
                // argument.
                wmDbContext = Activator.CreateInstance(GetDbContextType(dbContextFormat), new object[] { databaseIdentifier }) as WmDbContext;
            }
            catch (Exception ex)
            {
                wmDbContext = null;
                Console.WriteLine("Cannot instanciate the " + string.Format(dbContextFormat, _databaseEngine!) + ", error :" + ex.Message);
            }
            return wmDbContext;
        }

        public static WmDbContext GetOperationalDbContext(string databaseIdentifier)
        {
            // The default context made on failure gets no database identifier.
            return GetClientRelatedDbContext(EDatabaseContext.OperationalDbContext.GetDatabaseContextFormat(), databaseIdentifier) ?? new DefaultOperationalDbContext();
        }

        public static WmDbContext GetBigDataDbContext(string databaseIdentifier)
        {
            return GetClientRelatedDbContext(EDatabaseContext.BigDataDbContext.GetDatabaseContextFormat(), databaseIdentifier) ?? new DefaultBigDataDbContext();
        }

        public static WmDbContext GetUserDbContext()
        {
            return GetGlobalDbContext(EDatabaseContext.UserDbContext.GetDatabaseContextFormat()) ?? new DefaultUserDbContext();
        }

        public static WmDbContext GetSharedDbContext()
        {
            return GetGlobalDbContext(EDatabaseContext.SharedDbContext.GetDatabaseContextFormat()) ?? new DefaultSharedDbContext();
        }

        public static List<WmDbContext> GetAllClientRelatedDbContexts(string databaseIdentifier)
        {
            // This unlocked check only skips the call, because LoadDatabaseEngine checks again
            // under the lock.
            if (_databaseEngine == null)
                LoadDatabaseEngine();
            // Returns new instances on each call, operational first and big data second.
            return [GetClientRelatedDbContext(EDatabaseContext.OperationalDbContext.GetDatabaseContextFormat(), databaseIdentifier)
                ?? new DefaultOperationalDbContext()
                , GetClientRelatedDbContext(EDatabaseContext.BigDataDbContext.GetDatabaseContextFormat(), databaseIdentifier)
                ?? new DefaultBigDataDbContext()
            ];
        }

        public static List<WmDbContext> GetAllGlobalDbContexts()
        {
            if (_databaseEngine == null)
                LoadDatabaseEngine();
            return [GetUserDbContext()
                , GetSharedDbContext()
            ];
        }

        public static Type GetUserDbContextType()
        {
            return GetDbContextType(EDatabaseContext.UserDbContext.GetDatabaseContextFormat()) ?? typeof(DefaultUserDbContext);
        }
    }
}
