/*
 * A filter tag that passes fixed strings and the given value to FilterTag and adds no logic.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientBSsidFilterTag: FilterTag
    {
        public AssociatedClientBSsidFilterTag(string value) : base("AssociatedClientBSsidFilterTag","BSsid", "BSSID", value) { }
    }
}
