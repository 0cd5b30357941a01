/*
 * Reports a new IP address and DHCP flag for one MAC address, along with an update status and
 * details. GetId appends "_" and the MAC, so each MAC address gets its own id.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class LocalIPAdressUpdateUpdatedServerSignal : ISignal
{
    public virtual string MACAddress { get; set; }
    public virtual string NewIPAddress { get; set; }
    public virtual bool IsDhcpEnabled { get; set; }


    public EUpdateStatus Status { get; set; }
    public string StatusDetails { get; set; }

    /// <summary>
    /// Derived only from Status: Done maps to "green", InError maps to "red", and every other
    /// status maps to "orange".
    /// </summary>
    public string StatusColor
    {
        get
        {
            if (Status == EUpdateStatus.Done) return "green";
            if (Status == EUpdateStatus.InError) return "red";

            return "orange";
        }
    }

    public string GetId()
    {
        return GetType().Name + "_" + MACAddress;
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
