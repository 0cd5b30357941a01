/*
 * Builds the map of CSV columns that a customizable product view model exposes, keyed by full
 * column name and ignoring case. System data is registered first with no key. Then each wireless
 * element, wireless interface and network interface is registered under its own name. Within each
 * object, every property carrying CsvFieldAttribute becomes one CsvColumnSchema holding the
 * property, target type, key and current value. When only selected fields are wanted, a property
 * is kept only if its selection flag property reads true.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools
{
    public static class CsvSchemaBuilder
    {
        public static Dictionary<string, CsvColumnSchema> BuildCsvCustomizationSchemas(
        CustomizableProductDataVM vm,
        bool handleOnlySelectedFields)
        {
            var map = new Dictionary<string, CsvColumnSchema>(StringComparer.OrdinalIgnoreCase);

            RegisterCustomizationTargetSchema(map, vm.CustomizableSystemData, null, handleOnlySelectedFields);

            // A null collection is treated as empty.
            foreach (var element in vm.CustomizableWirelessElements ?? new List<WirelessElementDataVM>())
                RegisterCustomizationTargetSchema(map, element, element.WirelessElementName, handleOnlySelectedFields);

            foreach (var element in vm.CustomizableWirelessInterfaces ?? new List<WirelessInterfaceDataVM>())
                RegisterCustomizationTargetSchema(map, element, element.WirelessInterfaceName, handleOnlySelectedFields);

            foreach (var element in vm.CustomizableNetworkInterfaces ?? new List<NetworkInterfaceDataVM>())
                RegisterCustomizationTargetSchema(map, element, element.NetworkInterfaceName, handleOnlySelectedFields);

            return map;
        }

        static void RegisterCustomizationTargetSchema(
            Dictionary<string, CsvColumnSchema> map,
            BaseProductItemDataVM obj,
            string key,
            bool handleOnlySelectedFields)
        {
            // A null object adds no columns.
            if (obj == null) return;

            var properties = obj.GetType().GetProperties();

            foreach (var p in properties)
            {
                var csvAttr = p.GetCustomAttribute<CsvFieldAttribute>();
                if (csvAttr == null)
                    continue;
                else
                {
                    if (handleOnlySelectedFields)
                    {
                        // The flag is the property named by SelectionFlagName when set, otherwise
                        // Is{Name}FieldSelected, so a property called Name uses
                        // IsNameFieldSelected. A missing flag property skips the field. The flag
                        // value is cast to bool?, so a flag of another type throws.
                        PropertyInfo? selectionAttribute = null;
                        if (!string.IsNullOrWhiteSpace( csvAttr.SelectionFlagName ))
                        {
                            selectionAttribute = obj.GetType().GetProperty(csvAttr.SelectionFlagName) ?? null;
                        }
                        else
                        {
                            selectionAttribute = obj.GetType().GetProperty("Is" + p.Name + "FieldSelected") ?? null;
                        }

                        if(selectionAttribute == null) continue;

                        if((bool?)selectionAttribute.GetValue(obj) != true) continue;
                    }

                    // CORRECT name (no alias)
                    var name = p.Name;

                    // Without a key this gives {target}.{property}; with a key it gives
                    // {target}.{key}.{property}, where target is the result of GetCsvTargetType().
                    // A repeated name overwrites the earlier entry.
                    var fullColumnName = $"{obj.GetCsvTargetType()}." + (key != null ? key + "." : "") + name;

                    map[fullColumnName] = new CsvColumnSchema
                    {
                        ColumnName = fullColumnName,
                        Property = p,
                        TargetType = obj.GetCsvTargetType(),
                        TargetKey = key,
                        CurrentValue = p.GetValue(obj)
                    };
                }
            }
        }
    }
}
