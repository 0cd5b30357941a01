/*
 * TFTP transfer direction with Get as 1 and Put as 2, so default(TransferType), which is 0,
 * matches no named member.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp
{
    public enum TransferType
    {
        Get = 1,
        Put = 2
    }
}
