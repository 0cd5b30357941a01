/*
 * Exposes a NetworkDTO's fields read-only for display. Addresses and labels pass through
 * unchanged, while the Mode and Status enums become their description text through GetDescription.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

using System.Net;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class NetworkVM
    {
        NetworkDTO _model;

        public NetworkVM(NetworkDTO dTO)
        {
            _model = dTO;
        }
         
        public int Index { get => _model.Index; }
        public string? Label { get => _model.Label; }

        public string? LabelMode { get => _model.Mode.GetDescription(); }
        public string? IPAddress { get => _model.IPAddress; }

        public string? IPMask { get => _model.IPMask; }

        public string? AddressMac { get => _model.MACAddress; }

        public string? StatusLabel { get => _model.Status.GetDescription(); }

        public int Id { get => _model.Id; }
    }
}
