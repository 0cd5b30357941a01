/*
 * Marks a view-model property as a CSV column; SelectionFlagName names the bool property that says
 * whether the field is selected.
 */
using System;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CsvFieldAttribute : Attribute
    {
        public string? Name { get; set; }
        public string? AllowedValues { get; set; }

        public string? SelectionFlagName { get; set; }
    }
}
