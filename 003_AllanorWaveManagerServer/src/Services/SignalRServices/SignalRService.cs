/*
 * Broadcasts signal objects to every client connected to AlertHub, using the signal's runtime
 * class name as the SignalR method name. The hub context is kept in a static field set when the
 * container constructs this class, and sends are skipped while it is null.
 */
using Allanor.WaveManager.Server.Hubs;
using Allanor.WaveManager.Server.Jobs;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using System;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;

namespace Allanor.WaveManager.Server.Services.SignalRServices
{
    public class SignalRService
    {
        public static IHubContext<AlertHub> _alertHub;

        public SignalRService(IHubContext<AlertHub> hub)
        {
            _alertHub = hub;
        }

        /// <summary>
        /// async void means callers cannot await or observe failures, so errors are caught and
        /// logged inside.
        /// </summary>
        public async void SendToAllAsync(ISignal signal)
        {
            if(_alertHub != null)
            {
                try
                {
                    await _alertHub.Clients.All.SendAsync(signal.GetType().Name, signal);
                }
                catch (Exception ex)
                {
                    // A failed send is written to standard error and the exception goes no
                    // further.
                    Console.Error.WriteLine($"SignalR send of {signal.GetType().Name} failed: {ex}");
                }
            }
        }
    }
}
