/*
 * Service contract with a Name, an integer InitializationOrder, and Initialize, Start and Stop
 * methods.
 */
namespace Allanor.WaveManager.Server.Services.OperationalServices
{
    public interface IOperationalService
    {
        int InitializationOrder { get; }
        string Name { get; }

        void Initialize ();

        void Start ();
        void Stop ();
    }
}
