/*
 * Wraps a network interface DTO for display. IP values come from the first IPv4 address in the
 * current status, and the IP mode is combined from the IPv4 and IPv6 settings.
 */
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class NetworkInterfaceVM
    {
        NetworkInterfaceDTO _model;
        public NetworkInterfaceVM(NetworkInterfaceDTO dTO)
        {
            _model = dTO;
        }

        public string Label => _model.Label;

        public EState State => _model.State;

        /// <summary>
        /// The mode is worked out by IPModeFactory from both the IPv4 and IPv6 modes together.
        /// </summary>
        public EIPMode Mode => IPModeFactory.GetIPMode(_model.IPv4Mode, _model.IPv6Mode);

        /// <summary>
        /// Only the first IPv4 address is shown; with no status or no addresses the result is null,
        /// not empty.
        /// </summary>
        public string IPAddress => _model.CurrentStatus?.IPv4Addresses?.FirstOrDefault()?.IPv4Address;

        public string IPMask => _model.CurrentStatus?.IPv4Addresses?.FirstOrDefault()?.IPv4Mask;

        public string MacAddress => _model.CurrentStatus?.MacAddress;

        public int Id => _model.Id;

        /// <summary>
        /// The DTO's own list instance is returned, so changes to it affect the wrapped model.
        /// </summary>
        public System.Collections.Generic.List<string> AssociatedInterfaceNames => _model.AssociatedInterfaceNames;
    }
}
