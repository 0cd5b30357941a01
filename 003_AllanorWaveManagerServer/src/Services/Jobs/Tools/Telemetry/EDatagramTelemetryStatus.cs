/*
 * Status codes for a telemetry datagram, running from 0 for NotInizialized up to 3.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry {
    public enum EDatagramTelemetryStatus : uint
    {
        NotInizialized = 0x00000000,

        OK = 0x00000001,

        Loss = 0x00000002,

        Accumulated = 0x00000003
    }
}
