/*
 * Declares small enums for compression, DFS state and DNS record codes, each with a display
 * Description.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.MqttData.Enums
{
    /// <summary>
    /// Bzip2 and Gzip take the implicit values 1 and 2. CompressionTools handles only these two,
    /// and None makes decompression fail.
    /// </summary>
    public enum ECompressionAlgorithm
    {
        [Description("None")]       None = 0,
        [Description("BZIP2")]      Bzip2,
        [Description("GZIP")]       Gzip
    }

    public enum EDfsState
    {
        [Description("Not Supported")]     NotSupported = 0,
        [Description("Supported")]         Supported
    }
    
    /// <summary>
    /// These values are the DNS record type numbers for A and AAAA, which is why they are not
    /// consecutive. The value 0 has no member.
    /// </summary>
    public enum EDnsRegisterCode
    {
        [Description("A")]      A   = 1,        // Ipv4
        [Description("AAAA")]   AAAA = 28       // Ipv6
    }
}
