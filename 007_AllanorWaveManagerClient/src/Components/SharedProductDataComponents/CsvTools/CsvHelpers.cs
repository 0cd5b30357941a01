/*
 * Static helpers for CSV import and export: unwrapping nullable types, quoting a value for output,
 * and converting a cell's text to a property's type. TryToConvertValue returns (success, value,
 * error). It handles enums, int and bool, and passes any other type through as the raw string.
 */
using Allanor.WaveManager.Shared.Extensions;
using System;
using System.Linq;
using System.Reflection;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools
{
    public static class CsvHelpers
    {
        /// <summary>
        /// For int? this gives int; non-nullable types come back unchanged.
        /// </summary>
        public static Type GetRealType(Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;

        }

        /// <summary>
        /// Quotes the value when it holds a comma, a quote or a newline, doubling any inner quotes,
        /// so say "hi" becomes "say ""hi""". Null or empty input gives an empty field.
        /// </summary>
        public static string Escape(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
            {
                return $"\"{value.Replace("\"", "\"\"")}\"";
            }

            return value;
        }

        public static (bool, object?, string?) TryToConvertValue(Type type, string value)
        {
            var realType = GetRealType(type);

            // Blank or whitespace-only text fails for every type, strings included.
            if(string.IsNullOrWhiteSpace(value))
                return (false, null, $"Value is required");

             try
            {
                if (realType.IsEnum)
                {
                    // Only public static fields, which are the enum's members, count as allowed,
                    // and any marked with CsvIgnoreAttribute are left out. Matching ignores case,
                    // so for members A and B the text b parses to B.
                    var allowedValues = realType
                               .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                               .Where(f => f.GetCustomAttribute<Shared.Extensions.CsvIgnoreAttribute>() == null)
                               .Select(f => f.Name)
                               .ToList();

                    if (!allowedValues.Contains(value, StringComparer.OrdinalIgnoreCase))
                    {
                        return (false, null, $"Invalid value '{value}'. Allowed values: '{string.Join(", ", allowedValues)}'");
                    }

                    var enumValue = System.Enum.Parse(realType, value, true);

                    return (true, enumValue, null);
                }

                if (realType == typeof(int))
                {
                    if (!int.TryParse(value, out int result))
                        return (false, null, "Invalid integer value '" + value + "'");

                    return (true, result, null);
                }

                // bool.TryParse accepts true and false in any case; other words such as yes fail.
                if (realType == typeof(bool))
                {
                    if (!bool.TryParse(value, out bool result))
                        return (false, null, "Invalid boolean value '" + value + "'");

                    return (true, result, null);
                }

                return (true, value, null);
            }
            catch (Exception ex)
            {
                return (false, null, "Value conversion error: " + ex.Message);
            }
        }
    }
}
