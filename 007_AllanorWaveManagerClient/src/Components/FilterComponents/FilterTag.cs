/*
 * Base filter tag that names a property of the filtered item type together with a string value,
 * and uses reflection to test or write that property on an item.
 */
using Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.FilterComponents
{
    public abstract class FilterTag
    {
        public string TagId { get; set; }
        public string Value { get; set; }
        public string PropretyName { get; set; }
        public string PropretyDescription { get; set; }
        public bool IsDateRange { get; set; }
        public bool HasEnumFixedValue { get; set; }

        public virtual string GetDescription()
        {
            return Value;
        }

        public FilterTag(string tagId, string propretyName, string propretyDescription, string value, bool isDateRange = false)
        {
            TagId = tagId;
            PropretyName = propretyName;
            PropretyDescription = propretyDescription;
            Value = value;
            IsDateRange = isDateRange;
        }

        /// <summary>
        /// Does a case-insensitive substring match on the property's string form; for example,
        /// Value "abc" matches "xABCy". A null property value fails the match, while an unknown
        /// property name lets every item pass.
        /// </summary>
        public virtual bool WhereRequest<T>(object item)
        {
            var prop = typeof(T).GetProperty(PropretyName);
            if (prop != null)
            {
                return prop.GetValue((T)item)?.ToString().Contains(Value, StringComparison.OrdinalIgnoreCase) ?? false;
            }
            return true;
        }

        /// <summary>
        /// Writes the string Value directly, so the property must accept a string. Unknown property
        /// names are ignored.
        /// </summary>
        public virtual void SetPropertieValue<T>(object item)
        {
            var prop = typeof(T).GetProperty(PropretyName);
            if (prop != null)
            {
                prop.SetValue((T)item, Value);
            }
        }
    }
}
