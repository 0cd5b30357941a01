/*
 * Turns one stored wireless interface update into a request that applies the same role, SSID and
 * security settings to each named wireless interface. The constructor keeps the update and the
 * names. GetUpdateRequestAsync reads the update's data once and builds one entry per name, with
 * entries differing only in Name. It then returns the entries, with the update's Id and type, as a
 * result that is always marked as generated.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    /* ************************************************************************/
    public class WirelessInterfaceUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly WirelessInterfaceUpdate _wirelessInterfaceUpdate;
        /// <summary>
        /// Targets of the update, taken in list order; an empty list yields an empty Data array
        /// that is still marked as generated.
        /// </summary>
        private readonly List<string> _wirelessInterfaceNames;

        /* ********************************************************************/
        public Update Update { get { return _wirelessInterfaceUpdate; } }
        public string Name { get { return "Wireless interface update"; } }

        /* ********************************************************************/
        public WirelessInterfaceUpdateRequestGenerator(
            WirelessInterfaceUpdate wirelessInterfaceUpdate,
            List<string> wirelessInterfaceNames)
        {
            _wirelessInterfaceUpdate = wirelessInterfaceUpdate;
            _wirelessInterfaceNames = wirelessInterfaceNames;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            WirelessInterfaceUpdateData updateData = _wirelessInterfaceUpdate.Data;
            // With names wlan0 and wlan1, two entries are built that carry the same role, SSID,
            // security mode and security key. The key is placed into each entry exactly as stored
            // in the update.
            WirelessInterfaceUpdateRequestData[] updateRequestData = _wirelessInterfaceNames.Select(name => new WirelessInterfaceUpdateRequestData()
            {
                Name = name,
                Role = updateData.Role,
                Ssid = updateData.Ssid,
                SecurityMode = updateData.SecurityMode,
                SecurityKey = updateData.SecurityKey,
            }
            ).ToArray();

            // No step can fail, so ErrorMessage is never set.
            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest()
                {
                    Id = _wirelessInterfaceUpdate.Id,
                    Type = _wirelessInterfaceUpdate.UpdateType,
                    Data = updateRequestData
                }
            };
        }
    }
}
