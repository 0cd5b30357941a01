/*
 * Inputs for a firmware upload: the product's IP address as text, the firmware file path, the
 * password, and whether to skip the TFTP enable request.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp
{
    public class TftpFirmwareUpdateRequest
    {
        public  TftpFirmwareUpdateRequest()
        {
        }
        
        public string? ProductIPAddress { get; set; }
        
        public string? DataPath { get; set; }
        
        public string? Password { get; set; }
        
        public bool IsProductInEmergencyUpgrade { get; set; }
    }
}
