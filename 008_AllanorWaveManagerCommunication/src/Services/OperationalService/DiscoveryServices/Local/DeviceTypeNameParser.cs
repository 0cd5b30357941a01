/*
 * Splits a device type name on underscores into four fields (model, firmware id, firmware version,
 * extension); the fields stay empty strings until a name with exactly four parts is parsed.
 */
namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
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
            string[] words = DeviceTypeName.Split('_');
            // Any other part count, for example "A_B_C" giving three parts, leaves all four
            // properties at their previous values, so one bad name does not partly overwrite them.
            if (words.Count() == 4)
            {
                Model = words[0];
                FirmwareId = words[1];
                FirmwareVersion = words[2];
                Extension = words[3];
            }
        }
    }
}
