/*
 * A filter tag that passes fixed identifiers and the given value to FilterTag, with no overrides.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientSsidFilterTag: FilterTag
    {
        public AssociatedClientSsidFilterTag(string value) : base("AssociatedClientSsidFilterTag","Ssid", "SSID", value) { }
    }
}
