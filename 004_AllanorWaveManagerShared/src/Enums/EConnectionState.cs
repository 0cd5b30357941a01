/*
 * Connection status; the default value 0 means NotConnected.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EConnectionState
{
    [Description("Not Connected")]
    NotConnected = 0,
    [Description("Connected")]
    Connected = 1,
}
