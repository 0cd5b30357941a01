/*
 * Describes one network of a product: index, label, status, optional mode, and IP address, mask
 * and MAC address as text. Mode is nullable, while Status always holds a value.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems
{
    public class NetworkDTO
    {
        public int Id { get; set; }
        public string ProductId { get; set; }
        public int Index { get; set; }
        public string Label { get; set; }
        public ENetworkStatus Status { get; set; }
        public ENetworkMode? Mode { get; set; }
        public string IPAddress { get; set; }
        public string IPMask { get; set; }
        public string MACAddress { get; set; }
    }
}
