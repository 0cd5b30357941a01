/*
 * Reports the wireless connection as 0 for not connected or 9 for connected, with no labels.
 */
namespace Allanor.WaveManager.Shared.Enums;

public enum EWirelessConnectionStatus
{
    NotConnected = 0,
    Connected = 9
}
