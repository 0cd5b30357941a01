/*
 * Gathers the base management API address and the path suffixes for device, license, certificate,
 * file and statistics endpoints, each of which starts with a slash so it can follow the base
 * address directly.
 */
namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.AwsClientServices
{
    public static class AwsClientManagerConstants  
    {
        public const string AWS_WM_MANAGEMENT_API = "https://wm-management-api.example";
        public const string AWS_MQTT_CLIENT_ACTIVATION_URL_SUFFIX = "/device/activate";
        public const string AWS_MQTT_CLIENT_ASSOCIATION_URL_SUFFIX = "/device/associate";
        public const string AWS_MQTT_CLIENT_DISASSOCIATION_URL_SUFFIX = "/device/disassociate";
        public const string AWS_MQTT_CLIENT_CONNECTION_DATA_RETRIEVAL_URL_SUFFIX = "/device/connectiondata";
        public const string AWS_LICENSE_ACTIVATION_URL_SUFFIX = "/license/activate";
        public const string AWS_MQTT_CLIENT_DEVICE_CERTIFICATE_ACTIVATION_URL_SUFFIX = "/device/certificate/activate";        
        public const string AWS_MQTT_CLIENT_DEVICE_CERTIFICATE_DEACTIVATION_URL_SUFFIX = "/device/certificate/deactivate";
        public const string AWS_PRESIGNED_UR_GENERATIONL_SUFFIX = "/file/presignedurl";
        /// <summary>
        /// Composite format string: string.Format inserts the object key unchanged at {0}, so key
        /// "cfg/a.bin" gives "/file?ObjectKey=cfg/a.bin".
        /// </summary>
        public const string AWS_OBJECT_KEY_SUFFIX_FORMAT = "/file?ObjectKey={0}";
        public const string AWS_WM_STATISTICS_SUFFIX = "/wmstatistics";
    }
}
