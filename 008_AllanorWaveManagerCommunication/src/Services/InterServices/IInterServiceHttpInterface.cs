/*
 * Lets a service expose the base API URL that other services call.
 */
namespace Allanor.WaveManager.Communication.Services.InterServices
{
    public interface IInterServiceHttpInterface
    {
        public string GetApiUrl();
    }
}
