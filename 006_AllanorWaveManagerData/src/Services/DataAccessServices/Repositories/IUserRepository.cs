namespace Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

/// <summary>
/// Repository over the user accounts database.
/// </summary>
public interface IUserRepository : IWmRepository
{
}
