/*
 * A filter tag that only passes fixed strings and the given value to the FilterTag constructor.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents.FilterTags
{
    public class AssociatedClientChannelFilterTag: FilterTag
    {
        public AssociatedClientChannelFilterTag(string value) : base("AssociatedClientChannelFilterTag","Channel", "Channel", value) { }
    }
}
