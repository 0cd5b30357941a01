/*
 * A filter tag that hands fixed identifiers and the given value to FilterTag, with no overrides.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientAPIdFilterTag: FilterTag
    {
        public AssociatedClientAPIdFilterTag(string value) : base("AssociatedClientAPIdFilterTag","APId", "AP Id", value) { }
    }
}
