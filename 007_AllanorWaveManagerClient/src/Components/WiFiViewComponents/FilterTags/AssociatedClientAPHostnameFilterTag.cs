/*
 * A filter tag that passes three fixed strings and the given value to FilterTag, adding no
 * behaviour of its own.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientAPHostnameFilterTag: FilterTag
    {
        public AssociatedClientAPHostnameFilterTag(string value) : base("AssociatedClientAPHostnameFilterTag","APHostname", "AP Hostname", value) { }
    }
}
