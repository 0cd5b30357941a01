/*
 * Extends IWmBL with Initialize and ReinitCache; ReinitCache defaults dueToUpdate to true.
 */
namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public interface ISingletonBL : IWmBL
    {
        void Initialize ();
        void ReinitCache (bool dueToUpdate = true);
    }
}
