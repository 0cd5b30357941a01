/*
 * Base class for components. A subclass that implements IListener is registered with the injected
 * SignalManager when parameters are set and removed on Dispose, and every subclass gets two view
 * toggles.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client
{
    // Components base class
    public class WMComponentBase : ComponentBase, IDisposable
    {
        [Inject] protected IStringLocalizer<App> Localize { get; set; }
        [Inject] protected SignalManager _signalManager { get; set; }
        [Inject] protected IDeploymentManager _deploymentManager { get; set; }
        protected bool _isReduced = false;
        protected bool _isExtanded = false;

        /// <summary>
        /// Subclasses that override Dispose must call base.Dispose to keep the listener removal.
        /// </summary>
        public virtual void Dispose()
        {
            if (this is Shared.SignalR.IListener)
            {
                _signalManager.Unsubscribe((Shared.SignalR.IListener)this);
            }
        }

        /// <summary>
        /// Runs after every parameter update, not only the first, so Subscribe can be called more
        /// than once for the same component.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (this is Shared.SignalR.IListener)
            {
                _signalManager.Subscribe((Shared.SignalR.IListener)this);
            }
        }

        protected virtual void OnReduceModeChanged()
        {
            _isReduced = !_isReduced;
            StateHasChanged();
        }

        /// <summary>
        /// Turning extended mode on clears reduced mode, but toggling reduced leaves extended as it
        /// is. Reduced and then extend gives extended only.
        /// </summary>
        protected virtual void OnExtandModeChanged()
        {
            _isExtanded = !_isExtanded;
            if (_isExtanded)
            {
                _isReduced = false;
            }
            StateHasChanged();
        }

    }
}
