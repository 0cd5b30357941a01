using System.ComponentModel;

namespace Allanor.WaveManager.Data.Services.DatabaseManagerServices;

/// <summary>
/// Represents the different types of database contexts available in the application.
/// </summary>
public enum EDatabaseContext
{
    /// <summary>
    /// Operational database context
    /// </summary>
    [DatabaseContextFormat("{0}OperationalDbContext")]
    [Description("Operational database context")]
    OperationalDbContext = 1,
    /// <summary>
    /// BigData database context
    /// </summary>
    [DatabaseContextFormat("{0}BigDataDbContext")]
    [Description("BigData database context")]
    BigDataDbContext = 2,
    /// <summary>
    /// User database context
    /// </summary>
    [DatabaseContextFormat("{0}UserDbContext")]
    [Description("User database context")]
    UserDbContext = 3,
    /// <summary>
    /// Shared database context
    /// </summary>
    [DatabaseContextFormat("{0}SharedDbContext")]
    [Description("Shared database context")]
    SharedDbContext = 4
}
