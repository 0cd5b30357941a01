namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

/// <summary>
/// Repository over the database shared by all tenants.
/// </summary>
public interface ISharedRepository : IWmRepository
{
}
