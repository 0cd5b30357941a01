/*
 * Formats a byte count with binary units and two decimals in the current culture. For example,
 * 1536 gives "1.50 Kilobytes". Values below 1024, negatives included, print as plain bytes.
 */
namespace Allanor.WaveManager.Shared.Tools;

public static class SizeTools
{
    public static string GetFormatttedSize(long bytes_B)
    {
        return bytes_B switch
        {
            >= 1073741824 => $"{bytes_B / 1073741824.0:F2} Gigabytes",
            >= 1048576 => $"{bytes_B / 1048576.0:F2} Megabytes",
            >= 1024 => $"{bytes_B / 1024.0:F2} Kilobytes",
            _ => $"{bytes_B} Bytes"
        };
    }
}
