/*
 * Layout version of the listener handling: layouts that implement IListener are subscribed on each
 * parameter set and unsubscribed on Dispose.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client
{
    // Components base class
    public class WMLayoutComponentBase : LayoutComponentBase, IDisposable
    {
        [Inject] public IStringLocalizer<App> Localize { get; set; }
        /// <summary>
        /// The manager is private here, so derived layouts cannot reach it, unlike the protected
        /// one in WMComponentBase.
        /// </summary>
        [Inject] private SignalManager _signalManager { get; set; }

        

        public virtual void Dispose()
        {
            if (this is Shared.SignalR.IListener)
            {
                _signalManager.Unsubscribe((Shared.SignalR.IListener)this);
            }
        }

        protected override void OnParametersSet()
        {
            if (this is Shared.SignalR.IListener)
            {
                _signalManager.Subscribe((Shared.SignalR.IListener)this);
            }
        }
    }
}
