/*
 * HTTP service contract with one method that returns an API URL string.
 */
namespace Allanor.WaveManager.Client.Services.HttpServices;

public interface IBaseHttpService
{
    string GetApiUrl();
}
