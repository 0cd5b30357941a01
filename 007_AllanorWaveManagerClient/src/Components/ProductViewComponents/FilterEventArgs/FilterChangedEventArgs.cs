/*
 * Carries the set of currently applied filter tags, which may be null, as event data for filter
 * change notifications.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;

using System.Collections.Generic;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterEventArgs
{
    public class FilterChangedEventArgs : System.EventArgs
    {
        public IEnumerable<FilterTag>? CurrentFilterTags { get; set; }

        public FilterChangedEventArgs(IEnumerable<FilterTag>? tags)
        {
            CurrentFilterTags = tags;
        }
    }
}
