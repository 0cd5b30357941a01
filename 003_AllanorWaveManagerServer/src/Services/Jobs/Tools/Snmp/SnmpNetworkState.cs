/*
 * Snapshot of one network on a product: identity, status, optional interface index and mode, IP
 * settings and member elements.
 */
using SnmpSharpNet;
using System.Runtime.CompilerServices;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpNetworkState
{
    public int Index { get; set; }
    public string? Name { get; set; }
    public string? Label { get; set; }
    public ENetworkStatus Status { get; set; }
    public int? InterfaceIndex { get; set; }
    
    public ENetworkMode? Mode { get; set; }

    public string? IPAddress { get; set; }
    public string? IPGateway { get; set; }
    public string? IPMask { get; set; }
    public string? MACAddress { get; set; }
    /// <summary>
    /// Member elements by name and by index; either array may be null, and the names array may hold
    /// null entries.
    /// </summary>
    public string?[]? MemberElementNames { get; set; }
    public int[]? MemberElementIndexs { get; set; }
}
