/*
 * Collects the criteria that pick which network interfaces an update targets and turns the ticked
 * ones into a list of filters. Each criterion pairs a value with a selection flag;
 * HasAnySelectedUpdateField reports whether any flag is set, and GetFilterFields emits one filter
 * per ticked criterion, two for the IP mode. Label starts ticked, so a new instance already has
 * one criterion.
 */
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class NetworkInterfaceUpdateFilterVM
    {
        public List<string> LabelFilterEntries { get; set; } = [];
        public string Label { get; set; }
        public bool IsStateFieldSelected { get; set; }
        public List<EState> StateFilterEntries { get; set; } = [];
        public EState State { get; set; }
        public bool IsIPModeFieldSelected { get; set; }
        public List<EIPMode> IPModeFilterEntries { get; set; } = [];
        public EIPMode IPMode { get; set; }
        public bool IsIPv4AddressFieldSelected { get; set; }
        public List<string> IPv4AddressFilterEntries { get; set; } = [];
        public string IPv4Address { get; set; }
        public bool IsIPv6AddressFieldSelected { get; set; }
        public List<string> IPv6AddressFilterEntries { get; set; } = [];
        public string IPv6Address { get; set; }
        /// <summary>
        /// Defaults to true, so HasAnySelectedUpdateField returns true for a fresh instance even
        /// before the user picks anything.
        /// </summary>
        public bool IsLabelFieldSelected { get; set; } = true;

        public bool HasAnySelectedUpdateField()
        {
            return IsStateFieldSelected || IsLabelFieldSelected || IsIPModeFieldSelected ||
                IsIPv4AddressFieldSelected || IsIPv6AddressFieldSelected;
        }

        /// <summary>
        /// Builds the filters in a fixed order: Label, State, IPv4Mode, IPv6Mode, IPv4Address,
        /// IPv6Address. Every filter uses the Or operator, and enum values are sent as their names
        /// via ToString. For example, with Label and IP mode ticked the list holds three entries:
        /// Label, IPv4Mode and IPv6Mode. With nothing ticked the list is empty.
        /// </summary>
        public List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>> GetFilterFields()
        {

            List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>> updateFilters = new();

            // Label is passed as is, so a null Label gives a filter with a null value.
            if (IsLabelFieldSelected)
            {
                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.Label,
                    Value = Label,
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });
            }

            if (IsStateFieldSelected)
            {
                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.State,
                    Value = State.ToString(),
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });
            }

            // The single IPMode choice is split into an IPv4 and an IPv6 mode through
            // IPModeFactory, giving one filter per address family.
            if (IsIPModeFieldSelected)
            {
                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.IPv4Mode,
                    Value = IPModeFactory.GetIPv4Mode(IPMode).ToString(),
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });

                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.IPv6Mode,
                    Value = IPModeFactory.GetIPv6Mode(IPMode).ToString(),
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });
            }

            // The address string is passed as typed; nothing here checks its format.
            if (IsIPv4AddressFieldSelected)
            {
                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.IPv4Address,
                    Value = IPv4Address,
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });
            }

            if (IsIPv6AddressFieldSelected)
            {
                updateFilters.Add(new TUpdateFilter<EUpdateNetworkInterfaceFilterKey>
                {
                    Key = EUpdateNetworkInterfaceFilterKey.IPv6Address,
                    Value = IPv6Address,
                    ConditionalOperator = EUpdateFilterConditionalOperator.Or
                });
            }

            return updateFilters;
        }
    }
}
