/*
 * Carries a file sharing operation's outcome state and its accompanying message text.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing.Aws
{
    public class BaseAwsFileSharingOperationResponse
    {
        public EAwsFileSharingOperationState StatusCode { get; set; }
        public string Message { get; set; }
    }
}
