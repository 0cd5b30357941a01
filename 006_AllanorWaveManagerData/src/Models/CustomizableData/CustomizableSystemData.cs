/*
 * Holds editable system settings: hostname, description, and NTP server names that share one port.
 */
namespace Allanor.WaveManager.Data.Models.CustomizableData;
public class CustomizableSystemData
{
    public string Hostname { get; set; }
    public string Description { get; set; }

    //NTP
    public List<string> NTPServerNames { get; set; }
    public int NTPServerPort { get; set; }
}
