/*
 * A filter tag that passes three fixed strings and the given value to FilterTag, adding no
 * behaviour of its own.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientMacAddressFilterTag: FilterTag
    {
        public AssociatedClientMacAddressFilterTag(string value) : base("AssociatedClientMacAddressFilterTag","MacAddress", "Mac Address", value) { }
    }
}
