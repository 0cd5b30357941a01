/*
 * Reports progress of a local IP address change for a MAC address: the new address as a string,
 * the DHCP flag, an update status with details, and a StatusColor read from that status. GetId
 * returns the runtime class name.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceSignals;

public class LocalIPAddressUpdateInterServiceSignal : IInterServiceSignal
{
    #region Public properties

    /// <summary>
    /// These first three properties are virtual, so a subclass may override them; Status and
    /// StatusDetails are not.
    /// </summary>
    public virtual string? MACAddress { get; set; }
    public virtual string? NewIPAddress { get; set; }
    public virtual bool IsDhcpEnabled { get; set; }
    public EUpdateStatus Status { get; set; }
    public string? StatusDetails { get; set; }

    /// <summary>
    /// Done maps to green and InError to red. Every other status, including any value added
    /// later, shows orange.
    /// </summary>
    public string StatusColor
    {
        get
        {
            switch (Status)
            {
                case EUpdateStatus.Done:
                    return "green";
                
                case EUpdateStatus.InError:
                    return "red";
               
                default:
                    return "orange";
            }
        }
    }

    #endregion
    
    #region Implementation of IInterServiceSignal

    public string GetId()
    {
        return GetType().Name ?? "";
    }

    #endregion
}
