/*
 * Base contract shared by business-logic services: a Reset method and an integer ResetOrder.
 */
namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public interface IWmBL
    {
        int ResetOrder { get; }

        void Reset();
    }
}
