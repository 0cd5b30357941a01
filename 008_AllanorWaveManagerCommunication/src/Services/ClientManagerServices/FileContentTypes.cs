/*
 * Maps each shared file kind to the MIME type sent with it; all four share the generic binary type
 * application/octet-stream, so changing one kind means changing only its own constant.
 */
namespace Allanor.WaveManager.Communication.Services.ClientManagerServices
{
    public static class FileContentTypes
    {
        public const string REFEREBCE_CONFIGURATION_CONTENT_TYPE = "application/octet-stream";
        public const string FIRMWARE_FILE_CONTENT_TYPE = "application/octet-stream";
        public const string HTTPS_CERTIFICATE_FILE_CONTENT_TYPE = "application/octet-stream";
        public const string ARCHIVE_FILE_CONTENT_TYPE = "application/octet-stream";
    }
}
