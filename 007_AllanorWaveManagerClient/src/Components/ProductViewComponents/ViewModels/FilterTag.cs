/*
 * Base for filter tags that match or fill an item's property by reflection. The property is named
 * by string in PropretyName and the filter text is held in Value; subclasses fix the id and
 * property name and may override matching or display.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public abstract class FilterTag
    {
        public string TagId { get; set; }
        public string Value { get; set; }
        public string PropretyName { get; set; }
        public bool IsDateRange { get; set; }
        public bool HasEnumFixedValue { get; set; } = false;
        public virtual string GetDescription()
        {
            return Value;
        }

        public FilterTag(string tagId, string propretyName, string value, bool isDateRange = false)
        {
            TagId = tagId;
            PropretyName = propretyName;
            Value = value;
            IsDateRange = isDateRange;
        }

        public virtual bool WhereRequest<T>(object item)
        {
            var prop = typeof(T).GetProperty(PropretyName);
            if (prop != null)
            {
                return prop.GetValue((T)item)?.ToString().Contains(Value, StringComparison.OrdinalIgnoreCase) ?? false;
            }
            return true;
        }

        public virtual void SetPropertieValue<T>(object item)
        { 
            PropertyInfo? filterProperty = typeof(T).GetProperty(PropretyName);
            if (filterProperty != null) filterProperty.SetValue((T)item, Value);
        }
    }
}
