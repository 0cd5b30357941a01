/*
 * Holds a TFTP error's numeric code and message text, set either through the two-argument
 * constructor or afterwards through the properties.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp
{
    public class ErrorPacket
    {
        public short Code { get; set; }

        public string Message { get; set; }

        public ErrorPacket()
        {
            
        }

        public ErrorPacket(short Code, string Message)
        {
            this.Code = Code;
            this.Message = Message;
        }

    }
}
