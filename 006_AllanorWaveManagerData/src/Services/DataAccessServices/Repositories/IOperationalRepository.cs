namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

/// <summary>
/// Repository over the per-tenant operational database.
/// </summary>
public interface IOperationalRepository : IWmRepository
{
}
