/*
 * Small read-only contracts for items that expose a version, a firmware id or an IP address.
 */
namespace Allanor.WaveManager.Client.SortableItems;

public interface IHasVersion
{
    public string Version { get; }
}

public interface IHasFirmware
{
    public string FirmwareId { get; }
}

public interface IHasIp
{
    public string IPAddress { get; }
}
