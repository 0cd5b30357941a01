using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using System.Reflection;

namespace Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts
{
    /// <summary>
    /// Picks the engine-specific context type by name: the DatabaseEngine setting plus a generic
    /// name, e.g. "PostgreSql" + "SyslogDbContext" gives PostgreSqlSyslogDbContext.
    /// </summary>
    public class WmDbContextFactory
    {
        public const string DatabaseEngineParameter = "DatabaseEngine";

        public const string GenericOperationalDbContextName = "OperationalDbContext";
        public const string GenericSyslogDbContextName = "SyslogDbContext";

        private static string? databaseEngine;

        /// <summary>
        /// Load the DBMS type from the configuration file
        /// </summary>
        public static void LoadDatabaseEngine()
        {
            var config = new ConfigurationBuilder()
                    .AddJsonFile("appsettings.json")
                    .Build();

            // It may be null if the key is missing, in which case the type name has no prefix and
            // the file is read again on the next call.
            databaseEngine = config[DatabaseEngineParameter];
        }

        /// <summary>
        /// Gets the DBMS type according to the given generic DbContext name
        /// </summary>
        /// <param name="dbContextName">generic DbContext name</param>
        /// <returns>the type of the DBMS for the given generic name</returns>
        /// <example>GetDbContextType("OperationalDbContext") => PostgreSQL => PostgreSQLOperationalDbContext, MsSql => MsSQLOperationalDbContext</example>
        public static Type GetDbContextType(string dbContextName)
        {
            if (databaseEngine == null)
            {
                LoadDatabaseEngine();
            }

            Type? type = null;
            try
            {
                var typeName = $"Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts.{databaseEngine}{dbContextName}, {Assembly.GetExecutingAssembly().GetName().Name}";
                // Type.GetType returns null rather than throwing for an unknown name, so the
                // fallback below does not cover a misspelled engine.
                type = Type.GetType(typeName);
            }
            catch (Exception e)
            {
                type = typeof(DefaultOperationalDbContext);
                Console.WriteLine($"Cannot find the {dbContextName} type for the engine {databaseEngine}, error :{e.Message}");

            }
            return type!;
        }

        /// <summary>
        /// Creates an instance of the genenic DbContext depending on the DBMS type
        /// </summary>
        /// <param name="dbContextName">The generic dbcontext name</param>
        /// <returns>an instance of the generic DbContext</returns>
        public static WmDbContext GetDbContext(string dbContextName)
        {
            if (databaseEngine == null)
            {
                LoadDatabaseEngine();
            }

            WmDbContext? context = null;
            try
            {
                var type = GetDbContextType(dbContextName);
                // If the type is null, CreateInstance throws and the fallback operational context
                // is used, even when a syslog context was asked for.
                context = Activator.CreateInstance(type) as WmDbContext;
            }
            catch (Exception e)
            {
                context = new DefaultOperationalDbContext();
                Console.WriteLine($"Cannot instanciate the {dbContextName} for the engine {databaseEngine}, error :{e.Message}");
            }

            return context!;
        }

        /// <summary>
        /// Creates an getOperational dbcontext
        /// </summary>
        /// <returns>an instance of the generic OperationalDbContext</returns>
        public static WmDbContext GetOperationnalDbContext()
        {
            return GetDbContext(GenericOperationalDbContextName);
        }
        /// <summary>
        /// Creates a syslog dbcontext
        /// </summary>
        /// <returns>an instance of the generic SyslogDbContext</returns>
        public static WmDbContext GetSyslogDbContext()
        {
            return GetDbContext(GenericSyslogDbContextName);
        }
        /// <summary>
        /// The result holds new instances, and disposing them is up to the caller.
        /// </summary>
        public static List<WmDbContext> GetAllWmDbContexts()
        {
            if (databaseEngine == null)
            {
                LoadDatabaseEngine();
            }
            List<WmDbContext> _dbContexts = new List<WmDbContext>();
            _dbContexts.Add(GetOperationnalDbContext());
            _dbContexts.Add(GetSyslogDbContext());
            return _dbContexts;
        }

        /// <summary>
        /// The Identity store always uses the operational context type.
        /// </summary>
        public static Type GetEntityFrameworkStoreType()
        {
            return GetDbContextType(GenericOperationalDbContextName);
        }

    }
}
