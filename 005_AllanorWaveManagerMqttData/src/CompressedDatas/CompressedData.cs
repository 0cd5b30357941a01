/*
 * Carries a compressed payload as text, tagged with its algorithm. CompressionTools.TryDecompress
 * treats Data as Base64.
 */
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.CompressedDatas
{
    public class CompressedData
    {
        public ECompressionAlgorithm    CompressionAlgorithm { get; set; }
        public string?                  Data { get; set; }
    }
}
