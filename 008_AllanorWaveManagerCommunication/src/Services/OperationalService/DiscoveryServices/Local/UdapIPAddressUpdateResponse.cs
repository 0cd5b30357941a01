/*
 * Holds an IP-address update result: ErrorCode starts at -1, meaning no reply, so
 * IsResponseReceived is false until a code is set; 0 means success.
 */
namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class UdapIPAddressUpdateResponse
    {
        public const int NON_RECEIVED_ERROR_CODE = -1;
        public const int SUCCESS_CODE = 0;
        public const int INVALID_PASSWORD_ERROR_CODE = 1;
        public const int EMPTY_PASSWORD_ERROR_CODE = 2;
        public int ErrorCode { get; set; } = NON_RECEIVED_ERROR_CODE;
        public byte[] HashCode { get; internal set; }
        public bool IsResponseReceived => ErrorCode != NON_RECEIVED_ERROR_CODE;
    }
}
