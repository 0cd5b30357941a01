namespace Allanor.WaveManager.Shared.DTO.Database;

/// <summary>
/// This class represents a request for database reset.
/// </summary>
public class ResetDatabaseRequestDTO
{
    /// <summary>
    /// Get/set a boolean true if <see cref="DataInflux.OperationalDatabaseContext"/> must be reset.
    /// </summary>
    public bool IsResetOperationalDataEnabled { get; set; }

    /// <summary>
    /// Get/set a boolean true if <see cref="DataInflux.BigDataDatabaseContext"/> must be reset.
    /// </summary>
    public bool IsResetBigDataEnabled { get; set; }
}
