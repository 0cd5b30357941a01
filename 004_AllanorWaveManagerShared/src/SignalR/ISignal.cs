namespace Allanor.WaveManager.Shared.SignalR
{
    /// <summary>
    /// Implemented when a class wants to receive updates from signals inside SignalManager.
    /// </summary>
    public interface ISignal
    {
        /// <summary>
        /// A getter for an ID that can be used to cancel the signal when we don't need it anymore.
        /// </summary>
        /// <returns></returns>
        string GetId();

        /// <summary>
        /// Indicates that the signal must be handled instantly instead of being put inside the async queue.
        /// </summary>
        /// <returns></returns>
        bool MustBeHandledInstantly();
    }
}
