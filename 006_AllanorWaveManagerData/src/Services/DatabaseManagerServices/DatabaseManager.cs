/*
 * Runs lifecycle operations over two lists of EF Core contexts: the global ones and those tied to
 * one client id. Both lists are fetched from WmDbContextFactory once, in the constructor. Create,
 * remove, reset and import each walk a list and act on one context at a time. When that action
 * throws, its message is written to the console and the loop moves on, so the caller gets no
 * exception back. The combined Create and Remove methods handle the global list before the client
 * list.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Microsoft.EntityFrameworkCore;

namespace Allanor.WaveManager.Data.Services.DatabaseManagerServices;

/*
 * This class is in charge to deal with database.
 * It create, update or drop database or database table required by WaveManager application service
 */
public class DatabaseManager
{
    public const int DATABASE_KO_EXIT_CODE = 60;
    private readonly String _clientId;
    /// <summary>
    /// Replaced once by the constructor and never reloaded, so every operation below iterates these
    /// same context instances.
    /// </summary>
    private List<WmDbContext> _clientRelatedDatabaseConnections = new();
    private List<WmDbContext> _globalDatabaseConnections = new();

    public DatabaseManager(String clientId)
    {
        _clientId = clientId;
        // Loading runs inside the constructor, so _clientId must already be assigned: the
        // client-related lookup passes it to the factory.
        LoadDbConnections();
    }
    
    private void LoadDbConnections()
    {
        LoadGlobalDbConnections();
        LoadClientRelatedDbConnections();
    }

    private void LoadGlobalDbConnections()
    {
        _globalDatabaseConnections = WmDbContextFactory.GetAllGlobalDbContexts();
    }
    
    private void LoadClientRelatedDbConnections()
    {
        _clientRelatedDatabaseConnections = WmDbContextFactory.GetAllClientRelatedDbContexts(_clientId);
    }

    public void CreateOrUpdateAllDatabases()
    {
        CreateGlobalDatabases();
        CreateClientRelatedDatabases();
    }

    public void CreateGlobalDatabases()
    {
        foreach (var dbConnection in _globalDatabaseConnections)
        {
            
            // Only contexts that fail the check are migrated. Migrate applies pending EF Core
            // migrations and creates the database if it does not exist. The check sits outside the
            // try, so an exception thrown by it leaves the loop.
            if (dbConnection.IsDatabaseOK() == false)
            {
                try
                {
                    dbConnection.Database.Migrate();
                }
                catch (Exception e)
                {
                    // Only the message is printed, and the next context is still processed.
                    Console.WriteLine(e.Message);
                }
            }
        }
    }

    public void CreateClientRelatedDatabases()
    {
        foreach (var dbConnection in _clientRelatedDatabaseConnections)
        {
            
            // Same check-then-migrate flow as the global loop, over the client's contexts.
            if (dbConnection.IsDatabaseOK() == false)
            {
                try
                {
                    dbConnection.Database.Migrate();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }

    public void RemoveAllDatabases()
    {
        RemoveGlobalDatabases();
        RemoveClientRelatedDatabases();
    }

    public void RemoveGlobalDatabases()
    {
        foreach (var dbConnection in _globalDatabaseConnections)
        {
            try
            {
                // EnsureDeleted drops the whole database if it exists and does nothing when it is
                // already gone, so a second removal call finds nothing to delete.
                dbConnection.Database.EnsureDeleted();
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    public void RemoveClientRelatedDatabases()
    {
        foreach (var dbConnection in _clientRelatedDatabaseConnections)
        {
            try
            {
                dbConnection.Database.EnsureDeleted();
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    public void ResetClientRelatedDatabaseTables(EDatabaseContext context)
    {
        // Only client-related contexts whose GetRelatedDatabaseContext equals the given value are
        // reset, and global contexts are never touched. With no match, nothing happens.
        foreach (var dbConnection in _clientRelatedDatabaseConnections.Where(c =>
                     c.GetRelatedDatabaseContext() == context))
        {
            try
            {
                dbConnection.ResetRelatedDatabaseTables();
            }

            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    /// <summary>
    /// All stops at the first failing context, and &amp;&amp; skips the client list entirely when a
    /// global context fails. Two empty lists yield true.
    /// </summary>
    public bool AreAllDatabasesOK() => _globalDatabaseConnections.All(dbConnection => dbConnection.IsDatabaseOK()) && _clientRelatedDatabaseConnections.All(dbConnection => dbConnection.IsDatabaseOK());

    public void ImportJsonData(String jsonDataFolderPath)
    {
        // Only client-related contexts import JSON, and each receives the same folder path. A
        // failure is reported together with the context's type name.
        foreach (var dbConnection in _clientRelatedDatabaseConnections)
        {
            try
            {
                dbConnection.ImportJsonData(jsonDataFolderPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error during importing json data, error : " + e.Message + " using the context " + dbConnection.GetType().Name);
            }
        }
    }
}
