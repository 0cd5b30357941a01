/*
 * Splits a device type name on underscores into Model, FirmwareId, FirmwareVersion and Extension.
 * Only a name with exactly four parts is accepted. Any other part count leaves every property
 * unchanged, which on a new instance means empty strings.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Tools
{
    public class DeviceTypeNameParser
    {
        public string Model { get; set; }
        public string FirmwareId { get; set; }
        public string FirmwareVersion { get; set; }
        public string Extension { get; set; }

        public DeviceTypeNameParser()
        {
            Model = "";
            FirmwareId = "";
            FirmwareVersion = "";
            Extension = "";
        }

        public void SplitInfo(string DeviceTypeName)
        {
            string[] substrings = DeviceTypeName.Split('_');

            if (substrings.Length == 4)
            {
                Model = substrings[0];
                FirmwareId = substrings[1];
                FirmwareVersion = substrings[2];
                Extension = substrings[3];
            }
        }
    }
}
