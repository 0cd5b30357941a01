/*
 * Keeps the stored list of network interfaces in step with the machine's live IPv4 adapters. Start
 * subscribes to the NetworkChange events and runs a first refresh, and every event funnels into
 * RefreshInterfaceList. That method allows one run per 3-second window and schedules a single
 * deferred run for events that arrive inside the window. Each run reloads the stored list through
 * InterfaceBL in a fresh scope, lists the up, non-loopback IPv4 addresses, and matches the two
 * with InterfaceComparer. It then writes new and changed entries back in one UpdateInterfaces
 * call.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace Allanor.WaveManager.Server.Services.OperationalServices;

public class InterfaceService : IOperationalService
{
    #region Fields

    /// <summary>
    /// Kept so every database access can open its own short-lived scope; InterfaceBL is always
    /// resolved from such a scope, never from this provider directly.
    /// </summary>
    private readonly IServiceProvider _rootServiceProvider;
    private readonly ILogger<InterfaceService> _logger;
    /// <summary>
    /// Cache of the stored interfaces; it stays null until Initialize runs, and each refresh
    /// replaces it with a fresh copy from the database.
    /// </summary>
    private List<Interface> _interfaces;

    /// <summary>
    /// Starts 5 seconds in the past, so the first refresh clears the 3-second throttle without
    /// waiting.
    /// </summary>
    private DateTime LastUpdate = DateTime.UtcNow.AddSeconds(-5);

    /// <summary>
    /// Set to 1 while a refresh is scheduled for the end of the current throttle window.
    /// </summary>
    private int _deferredRefreshPending;

    #endregion

    #region Constructors

    public InterfaceService(IServiceProvider serviceProvider, ILogger<InterfaceService> logger)
    {
        _rootServiceProvider = serviceProvider;
        _logger = logger;
    }

    #endregion

    #region IOperationalService members

    /// <summary>
    /// The scheduler sorts by this value in ascending order, so this service (1) is initialized and
    /// started before NotificationService (5).
    /// </summary>
    public int InitializationOrder => 1;

    public string Name => nameof(InterfaceService);

    public void Initialize()
    {
        _logger.LogDebug("InterfaceService is initialized.");

        // The scope is disposed after ToList has materialized the result, so the cached list does
        // not depend on the scope.
        using (IServiceScope scope = _rootServiceProvider.CreateScope())
        {
            InterfaceBL _interfaceBL = scope.ServiceProvider.GetService<InterfaceBL>();

            _interfaces = _interfaceBL.GetAllInterfaces().ToList();
        }
    }

    public void Start()
    {
        _logger.LogDebug("InterfaceService is started.");

        // Both events only trigger a refresh; Stop removes the same handlers.
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

        RefreshInterfaceList();
    }

    public void Stop()
    {
        _logger.LogDebug("InterfaceService is stopped.");

        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
    }

    #endregion

    #region Public members

    #endregion

    #region Private members

    private void RefreshInterfaceList()
    {
        // Waits at least 3 seconds between to refresh call to avoid event spam.
        if (DateTime.UtcNow - LastUpdate < TimeSpan.FromSeconds(3))
        {
            // Schedules a single refresh at the end of the window so the change is still applied.
            if (Interlocked.Exchange(ref _deferredRefreshPending, 1) == 0)
            {
                // Time left in the window, e.g. a refresh 1.2 s ago gives a 1.8 s delay; it is
                // clamped to zero if the window ended between the check and this line.
                TimeSpan delay = TimeSpan.FromSeconds(3) - (DateTime.UtcNow - LastUpdate);
                Task.Delay(delay < TimeSpan.Zero ? TimeSpan.Zero : delay).ContinueWith(_ =>
                {
                    // The flag is cleared before the refresh so an event during or after it can
                    // schedule the next deferred run; the refresh rechecks the throttle itself.
                    Interlocked.Exchange(ref _deferredRefreshPending, 0);
                    RefreshInterfaceList();
                });
            }
            return;
        }
        // Set before the work, so events arriving while this refresh runs are handled by a single
        // deferred refresh.
        LastUpdate = DateTime.UtcNow;

        // reloads interfaces in cache from DB
        Initialize();

        // Materialized once because GetCurrentUpInterfaces is a lazy iterator and the result is
        // compared several times below.
        List<Interface> currentUpInterfaceList = GetCurrentUpInterfaces().ToList();

        // Get the current up interfaces which are not stored yet.
        List<Interface> newInterfaces = currentUpInterfaceList.Except(_interfaces, new InterfaceComparer()).ToList();
        // New interfaces are enabled only when no interface is stored yet.
        newInterfaces.ForEach(itf => { itf.IsEnabled = _interfaces.Count() == 0; });

        // Get the current down interfaces and if they are already store set them as Down
        List<Interface> storedInterfacesDownInCurrentIp = _interfaces.Where(itf => itf.IsUp).Except(currentUpInterfaceList, new InterfaceComparer()).ToList();

        // Collects stored interfaces that were up but are no longer seen, plus changed ones below;
        // new interfaces go in a separate list, enabled only when nothing was stored yet (first
        // run).
        List<Interface> updatedInterfaces = new();
        storedInterfacesDownInCurrentIp.ForEach(itf =>
        {
            itf.IsUp = false;
            updatedInterfaces.Add(itf);
        });

        // Get the current network, if it is already stored, set it up
        List<Interface> commonStoredInterfaces = _interfaces.Intersect(currentUpInterfaceList, new InterfaceComparer()).ToList();
        InterfaceComparer interfaceComparer = new();
        commonStoredInterfaces.ForEach(commonStoredInterface =>
        {
            // Finds the live entry that matches the stored one, to copy its current address, mask
            // and description.
            Interface? currentInterface = currentUpInterfaceList.FirstOrDefault(currentInterface => interfaceComparer.Equals(currentInterface, commonStoredInterface));

            if (currentInterface != null)
            {
                // Only real changes are queued, e.g. a stored interface at the same address and
                // already up is skipped; an address change or a return from down marks it for
                // update.
                if (commonStoredInterface.IPAddress != currentInterface.IPAddress || !commonStoredInterface.IsUp)
                {
                    commonStoredInterface.IsUp = true; // The adapter was down now it is up
                    commonStoredInterface.IPAddress = currentInterface.IPAddress;
                    commonStoredInterface.Mask = currentInterface.Mask;
                    commonStoredInterface.Description = currentInterface.Description;

                    updatedInterfaces.Add(commonStoredInterface);
                }
            }
        });

        // Apply modifications
        if (newInterfaces.Any() || updatedInterfaces.Any())
        {
            // Nothing is written when both lists are empty, so repeated events with no change cost
            // no database call.
            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                InterfaceBL _interfaceBL = scope.ServiceProvider.GetService<InterfaceBL>();
                _interfaceBL.UpdateInterfaces(newInterfaces, updatedInterfaces);
            }
        }
    }

    /// <summary>
    /// Yields one entry per IPv4 unicast address, so an adapter with two IPv4 addresses produces
    /// two entries.
    /// </summary>
    private IEnumerable<Interface> GetCurrentUpInterfaces()
    {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface networkInterface in networkInterfaces)
        {
            if (networkInterface.OperationalStatus == OperationalStatus.Up
                && networkInterface.Supports(NetworkInterfaceComponent.IPv4))
            {
                IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();
                IPv4InterfaceProperties? ipv4Properties = ipProperties.GetIPv4Properties();

                if (ipv4Properties is not null)
                {
                    UnicastIPAddressInformationCollection unicasts = ipProperties.UnicastAddresses;

                    foreach (UnicastIPAddressInformation unicast in unicasts)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork
                            && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            // IsEnabled starts false here; the refresh decides the real value for
                            // new entries.
                            yield return new Interface
                            {
                                Name = networkInterface.Name,
                                Description = networkInterface.Description,
                                IsEnabled = false,
                                IsUp = true,
                                IPAddress = unicast.Address.ToString(),
                                Mask = unicast.IPv4Mask.ToString()
                            };
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Event Handlers

    private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
    {
        RefreshInterfaceList();
    }

    private void OnNetworkAddressChanged(object? sender, EventArgs e)
    {
        RefreshInterfaceList();
    }

    #endregion
}
