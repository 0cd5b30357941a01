/*
 * Event payload carrying the full set of filter tags that are active after a filter change.
 */
namespace Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs
{
    public class FilterChangedEventArgs : EventArgs
    {
        public IEnumerable<FilterTag> CurrentFilterTags { get; set; }

        public FilterChangedEventArgs(IEnumerable<FilterTag> tags)
        {
            CurrentFilterTags = tags;
        }
    }
}
