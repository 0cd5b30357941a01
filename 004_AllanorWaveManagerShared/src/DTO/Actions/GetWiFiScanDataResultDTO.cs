/*
 * Scan reply: the inherited command outcome plus the list of scan entries.
 */
namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class GetWiFiScanDataResultDTO: ActionResultDTO
    {
        public List <WiFiScanItemDTO> Data  { get; set; }
    }
}
