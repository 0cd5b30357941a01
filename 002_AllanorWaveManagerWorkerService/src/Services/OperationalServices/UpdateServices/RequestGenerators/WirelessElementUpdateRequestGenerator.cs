/*
 * Turns one stored wireless element update into a request that applies the same radio settings to
 * each named wireless element. The constructor keeps the update and the list of names.
 * GetUpdateRequestAsync reads the update's data once and builds one request-data entry per name,
 * with entries differing only in Name. It then wraps the array, with the update's Id and type, in
 * a result that is always marked as generated.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators
{
    /* ************************************************************************/
    public class WirelessElementUpdateRequestGenerator : IUpdateRequestGenerator
    {
        private readonly WirelessElementUpdate _wirelessElementUpdate;
        /// <summary>
        /// Targets of the update, used as the Name of each entry; an empty list gives an empty Data
        /// array that is still reported as generated.
        /// </summary>
        private readonly List<string> _wirelessElementNames;

        /* ********************************************************************/
        public Update Update { get { return _wirelessElementUpdate; } }
        public string Name { get { return "Wireless element update"; } }

        /* ********************************************************************/
        public WirelessElementUpdateRequestGenerator(
            WirelessElementUpdate wirelessElementUpdate,
            List<string> wirelessElementNames)
        {
            _wirelessElementUpdate = wirelessElementUpdate;
            _wirelessElementNames = wirelessElementNames;
        }

        /* ********************************************************************/
        public async Task<UpdateRequestGenerationResult> GetUpdateRequestAsync()
        {
            WirelessElementUpdateData updateData = _wirelessElementUpdate.Data;
            // Names are taken in list order, and duplicates produce duplicate entries. Names
            // radio0 and radio1 give two entries, each with the same state, label, mode, band,
            // channel width, channels, wide segments and transmit power. Nothing here validates
            // the settings or their combinations.
            WirelessElementUpdateRequestData[] updateRequestData = _wirelessElementNames.Select(name => new WirelessElementUpdateRequestData()
                {
                    Name = name,
                    State = updateData.State,
                    Label = updateData.Label,
                    WiFiMode = updateData.WiFiMode,
                    Band = updateData.Band,
                    ChannelWidth = updateData.ChannelWidth,
                    PrimaryChannel = updateData.PrimaryChannel,
                    PrimaryWideSegment = updateData.PrimaryWideSegment,
                    SecondaryWideSegment = updateData.SecondaryWideSegment,
                    MaximalTransmitPower_dBm = updateData.MaximalTransmitPower_dBm,
                }
            ).ToArray();
            
            // No failure path exists, so ErrorMessage is never set.
            return new UpdateRequestGenerationResult()
            {
                IsGenerated = true,
                UpdateRequest = new UpdateRequest()
                {
                    Id = _wirelessElementUpdate.Id,
                    Type = _wirelessElementUpdate.UpdateType,
                    Data = updateRequestData
                }
            };
        }
    }
}
