using Allanor.WaveManager.Server.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;

namespace Allanor.WaveManager.Server.Services.DatabaseServices;

/// <summary>
/// Manage all database instances
/// </summary>
public class DatabaseService
{
    /// <summary>
    /// Process exit code used by every fatal database failure in this service.
    /// </summary>
    public const int DATABASE_KO_EXIT_CODE = 60;
    private List<WmDbContext> _databaseConnections = new();

    /// <summary>
    /// Contexts are loaded once here, so contexts added to the factory later are not seen by this
    /// instance.
    /// </summary>
    public DatabaseService() { LoadDbConnections(); }

    /// <summary>
    /// Create if needed then migrate database and data schemas using context class
    /// </summary>
    public void CreateOrUpdateDb()
    {
        foreach (WmDbContext dbContext in _databaseConnections)
        {
            // A context already reported OK is left untouched, so Migrate only runs on missing or
            // not-yet-OK databases.
            if (dbContext.IsDatabaseOK())
            {
                //Db is already exist (created or managed by migrations) 
                continue;
            }
            try
            {
                //creating or migrate models
                //see : https://dzone.com/articles/database-migration-with-entity-framework
                dbContext.Database.Migrate();
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    $"Cannot create/update the database using context {dbContext.GetType().Name}, error " + e.Message);
                // Any migration failure ends the whole process, so later contexts in the list are
                // not migrated either.
                Environment.Exit(DATABASE_KO_EXIT_CODE);
            }
        }
    }

    private void LoadDbConnections()
    {
        _databaseConnections = WmDbContextFactory.GetAllWmDbContexts();
    }

    /// <summary>
    /// Remove all instances databases !
    /// </summary>
    public void RemoveDb()
    {
        //We need to handle all declared connections to create data models
        if (_databaseConnections.Any(dc => dc.IsDatabaseOK()))
        {
            foreach (WmDbContext dbContext in _databaseConnections)
            {
                if (dbContext.IsDatabaseOK())
                {
                    try
                    {
                        //remove database if exists if there are not remaining pending migrations (App database or Identity database)
                        dbContext.Database.EnsureDeleted();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(
                            $"Cannot remove database context {dbContext.GetType().Name} models, error " + e.Message);
                        // A failed delete ends the process, so databases later in the list are
                        // kept.
                        Environment.Exit(DATABASE_KO_EXIT_CODE);
                    }
                }
                else
                {
                    Console.WriteLine(
                        $"The database context {dbContext.GetType().Name} is not accessible !");
                }
            }
        }
        else
        {
            Console.WriteLine("The databases are not accessible !");
            Environment.Exit(DATABASE_KO_EXIT_CODE);
        }
    }

    public bool AreAllDatabasesOK()
    {
        // Returns true for an empty context list, since All holds vacuously.
        return _databaseConnections.All(dbConnection => dbConnection.IsDatabaseOK());
    }

    public void ImportJsonData(string jsonDataFolderPath)
    {
        //We need to handle all declared connections to create data models
        foreach (WmDbContext dbContext in _databaseConnections)
        {
            try
            {
                // Import errors are logged per context and do not stop the import into the
                // remaining contexts.
                dbContext.ImportJsonData(jsonDataFolderPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    $"Error during importing json data, error : {e.Message} using the context {dbContext.GetType().Name}");
            }
        }
    }
}
