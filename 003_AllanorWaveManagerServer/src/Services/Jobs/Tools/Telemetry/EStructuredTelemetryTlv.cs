/*
 * Type codes for structured telemetry TLVs, consecutive from Data_Package to Wireless_Mesh_Survey;
 * like the primitive codes they exceed int.MaxValue, hence uint.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry {
    public enum EStructuredTelemetryTlv : uint
    {
        Data_Package = 0xffc08000,
        Information = 0xffc08001,
        Roaming = 0xffc08002,
        Gps = 0xffc08003,
        Satellite = 0xffc08004,
        Gps_Precision = 0xffc08005,
        Wireless_State = 0xffc08006,
        Wireless_Association = 0xffc08007,
        Wireless_Mesh_Survey = 0xffc08008,
    }
}
