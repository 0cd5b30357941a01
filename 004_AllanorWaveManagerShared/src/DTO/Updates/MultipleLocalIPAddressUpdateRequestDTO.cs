/*
 * Groups local IP address items with a shared gateway, mask, DHCP flag, credentials and optional
 * UTC schedule; UserName and Password default to empty strings, not null.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

public class MultipleLocalIPAddressUpdateRequestDTO
{
    public List<LocalIPAddressUpdateRequestDTO> RequestItems { get; set; }
    public string GateWay { get; set; }
    public bool IsDhcpEnabled { get; set; }
    public string Mask { get; set; }
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public DateTime? PredictedDateTime_Utc { get; set; }
}
