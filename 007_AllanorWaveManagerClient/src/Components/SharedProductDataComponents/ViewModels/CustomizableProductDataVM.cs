/*
 * Holds the editable customization state for a product (system data plus wireless element,
 * wireless interface and network interface lists) and turns it into validation results, request
 * DTOs or CSV text. In manual mode the instance itself is validated and converted. In CSV mode,
 * TryToApplyCsvCustomizationRows clones the instance once per serial number, writes row values
 * into each clone by reflection, and marks each written field selected.
 * GetCustomizationUpdateRequestDTO later looks up the clone for a serial in
 * CsvCustomizableProductDataVMs. BuildCustomizationUpdateRequestDTO sends only sections that have
 * at least one selected field.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels
{
    public class CustomizableProductDataVM
    {
        /// <summary>
        /// Passed through to every child mapper in MapCustomizableProductData; this class does not
        /// read it otherwise.
        /// </summary>
        public bool IsSelectionActivated { get; set; }
        /// <summary>
        /// When true, CSV validation requires a non-empty CustomizationVersion.
        /// </summary>
        public bool IsCustomizationVersioningActivated { get; set; }
        /// <summary>
        /// Each of these four sections may be null; every method here treats a null section as
        /// "nothing to validate, map or send".
        /// </summary>
        public SystemDataVM? CustomizableSystemData { get; set; }
        public List<WirelessElementDataVM>? CustomizableWirelessElements { get; set; }
        public List<WirelessInterfaceDataVM>? CustomizableWirelessInterfaces { get; set; }
        public List<NetworkInterfaceDataVM>? CustomizableNetworkInterfaces { get; set; }

        public ECustomizationMethod CustomizationMethod { get; set; }
        public string GroupName { get; set; } = string.Empty;

        // CSV file fields:
        public string SerialNumber { get; set; } = string.Empty;
        public string? CsvCustomizationFile { get; set; } = null;

        // Customization versioning reference used when applying a customization:
        public string? CustomizationVersion { get; set; } = null;
        /// <summary>
        /// Read by ValidateCsvData and GetCustomizationUpdateRequestDTO; each entry is a clone
        /// whose SerialNumber identifies the device it applies to.
        /// </summary>
        public List<CustomizableProductDataVM>? CsvCustomizableProductDataVMs { get; set; } = null;

        /// <summary>
        /// Returns true only when the check applies (manual mode or forceCheck) and no section has
        /// a selected field. Null lists count as having no selection, so a fully empty manual model
        /// returns true and CSV mode returns false unless forced.
        /// </summary>
        public bool MustAnyFieldBeSelected(bool forceCheck = false)
        {
            if (forceCheck || CustomizationMethod == ECustomizationMethod.Manual)
            {
                if (!(CustomizableSystemData?.HasAnySelectedField() ?? false) &&
                    !(CustomizableWirelessElements?.Any(we => we.HasAnySelectedField()) ?? false) &&
                    !(CustomizableWirelessInterfaces?.Any(wi => wi.HasAnySelectedField()) ?? false) &&
                    !(CustomizableNetworkInterfaces?.Any(ni => ni.HasAnySelectedField()) ?? false))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<ValidationResult> Validate(IStringLocalizer localize)
        {
            // Any enum value other than Manual or Csv yields a single error attached to the
            // CustomizationMethod member.
            return CustomizationMethod switch
            {
                ECustomizationMethod.Manual => ValidateManualData(localize),
                ECustomizationMethod.Csv => ValidateCsvData(localize),
                _ => [new ValidationResult(localize["Invalid customization method"], ["CustomizationMethod"])],
            };
        }

        /// <summary>
        /// A lazy iterator: child Validate calls run only as the caller enumerates. Results come in
        /// section order: system, wireless elements, wireless interfaces, network interfaces.
        /// </summary>
        public IEnumerable<ValidationResult> ValidateManualData(IStringLocalizer localize)
        {
            if (CustomizableSystemData is not null)
            {
                foreach (var result in CustomizableSystemData.Validate(localize))
                    yield return result;
            }
            foreach (var wirelessElement in CustomizableWirelessElements ?? [])
            {
                foreach (var result in wirelessElement.Validate(localize))
                    yield return result;
            }
            foreach (var wirelessInterface in CustomizableWirelessInterfaces ?? [])
            {
                foreach (var result in wirelessInterface.Validate(localize))
                    yield return result;
            }
            foreach (var networkInterface in CustomizableNetworkInterfaces ?? [])
            {
                foreach (var result in networkInterface.Validate(localize))
                    yield return result;
            }
        }

        public IEnumerable<ValidationResult> ValidateCsvData(IStringLocalizer localize)
        {
            // An empty list fails the same way as a null one; both checks can yield, so up to two
            // errors come back.
            if (CsvCustomizableProductDataVMs is null || !CsvCustomizableProductDataVMs.Any())
            {
                yield return new ValidationResult(localize["Invalid CSV customization file"], ["CsvCustomizationFile"]);
            }
            if (IsCustomizationVersioningActivated && string.IsNullOrEmpty(CustomizationVersion))
            {
                yield return new ValidationResult(localize["Invalid customization version"], ["CustomizationVersion"]);
            }
        }

        /// <summary>
        /// Manual mode converts this instance and passes updateIndex through. CSV mode picks the
        /// first clone whose SerialNumber equals serialNumber exactly and always drops updateIndex.
        /// Returns null when there is no match or the CSV list is null.
        /// </summary>
        public CustomizationUpdateRequestDTO? GetCustomizationUpdateRequestDTO(string? serialNumber, int? updateIndex = null)
        {
            (CustomizableProductDataVM? customizableProductData, int? appliedUpdateIndex) = CustomizationMethod switch
            {
                ECustomizationMethod.Manual => (this, updateIndex),
                ECustomizationMethod.Csv => (CsvCustomizableProductDataVMs?.FirstOrDefault(c => c.SerialNumber == serialNumber), null),
                _ => (null, null),
            };

            if (customizableProductData is null)
            {
                return null;
            }

            return BuildCustomizationUpdateRequestDTO(customizableProductData, appliedUpdateIndex);
        }

        /// <summary>
        /// Unlike BuildCustomizationUpdateRequestDTO, this ignores selection and maps every
        /// section; null sections stay null.
        /// </summary>
        public CustomizableProductDataDTO GetCustomizableProductDataDTO()
        {
            var customizableProductData = new CustomizableProductDataDTO()
            {
                CustomizableSystemData = CustomizableSystemData?.GetCustomizableSystemDataDTO(),
                CustomizableWirelessElements = CustomizableWirelessElements?.Select(cwe => cwe.GetCustomizableWirelessElementDataDTO()).ToList(),
                CustomizableWirelessInterfaces = CustomizableWirelessInterfaces?.Select(cwi => cwi.GetCustomizableWirelessInterfaceDataDTO()).ToList(),
                CustomizableNetworkInterfaces = CustomizableNetworkInterfaces?.Select(cni => cni.GetCustomizableNetworkInterfaceDataDTO()).ToList()
            };

            return customizableProductData;
        }

        /// <summary>
        /// Produces a three-line CSV template from the current values. For example, with schema
        /// columns A (int) and B (bool) holding 5 and true, and GroupName "G1", the lines are
        /// "SerialNumber,GroupName,A,B", "string,string,int,bool" and "{SerialNumber},G1,5,True".
        /// </summary>
        public string GetSelectedCsvCustomizationContent()
        {
            var schema = CsvSchemaBuilder.BuildCsvCustomizationSchemas(this, true);
            // Column order in all three lines follows the schema's key order, so the header, type
            // and value lines stay aligned.
            var csvColumns = schema.Keys.ToList();

            var sb = new StringBuilder();

            // CSV structure :
            // line 1 - columns nominations
            // line 2 - columns types
            // line 3+ - values
            sb.AppendLine("SerialNumber,GroupName," + string.Join(",", csvColumns));
            // Decides the type cell for each column: an explicit AllowedValues on the attribute
            // wins, then enum member names, then int/bool/string, then the CLR type name.
            sb.AppendLine("string,string," + string.Join(",", csvColumns.Select(c =>
            {
                var column = schema[c];
                var attr = column.Property.GetCustomAttribute<CsvFieldAttribute>();

                if (!string.IsNullOrWhiteSpace(attr?.AllowedValues))
                    return attr.AllowedValues;

                var type = CsvHelpers.GetRealType(column.Property.PropertyType);

                // Enum members marked with CsvIgnoreAttribute are omitted, and the remaining names
                // are joined with '|', e.g. "A|B".
                if (type.IsEnum)
                    return string.Join("|",
                        type.GetFields(BindingFlags.Public | BindingFlags.Static)
                            .Where(f => f.GetCustomAttribute<CsvIgnoreAttribute>() == null)
                            .Select(f => f.Name));

                if (type == typeof(int))
                    return "int";

                if (type == typeof(bool))
                    return "bool";

                if (type == typeof(string))
                    return "string";

                return type.Name;
            })));
            // The escaped braces make the first cell the literal text "{SerialNumber}" rather than
            // a real serial. GroupName is written without passing through CsvHelpers.Escape.
            sb.AppendLine($"{{{nameof(SerialNumber)}}},{GroupName}," +
            string.Join(",", csvColumns.Select(c =>
            {
                var column = schema[c];
                var v = column.CurrentValue;

                // A null value becomes an empty cell; the import skips blank cells, so the field
                // keeps its existing value.
                if (v == null)
                    return "";

                if (v.GetType().IsEnum)
                {
                    return CsvHelpers.Escape(v.ToString()); // enum name
                }

                return CsvHelpers.Escape(Convert.ToString(v));
            })));

            return sb.ToString();
        }

        /// <summary>
        /// Runs three stages: column and value checks, building one clone per serial, then
        /// validating the clones. Each stage returns Fail as soon as result holds errors. Any
        /// exception becomes Fail carrying the errors gathered so far plus the exception message.
        /// </summary>
        public CsvCustomizationImportResult TryToApplyCsvCustomizationRows(List<CsvCustomizationRow> rows, IStringLocalizer localize)
        {
            var result = new CsvValidationResult();

            try
            {
                // Built from this instance, so only fields and sections present in this model can
                // be addressed by CSV columns.
                var schema = CsvSchemaBuilder.BuildCsvCustomizationSchemas(this, false);
                ValidateCustomizationRows(rows, schema, result);

                if (!result.IsValid)
                    return CsvCustomizationImportResult.Fail(result, null);

                List<CustomizableProductDataVM>? appliedCustomizableProductDataVMs = GetAppliedCustomizableProductDataVMs(rows, schema, result);

                if (!result.IsValid)
                    return CsvCustomizationImportResult.Fail(result, null);

                CsvCustomizationImportResult.ValidateCustomizableProductDataVMs(appliedCustomizableProductDataVMs, result, localize);

                if (!result.IsValid)
                    return CsvCustomizationImportResult.Fail(result, null);

                return CsvCustomizationImportResult.Success(appliedCustomizableProductDataVMs);
            }
            catch (Exception ex)
            {
                return CsvCustomizationImportResult.Fail(result, ex.Message);
            }
        }

        /// <summary>
        /// Collects errors for every row and column rather than stopping at the first one. A
        /// converted value is discarded here, because this pass only checks that each cell can be
        /// converted.
        /// </summary>
        private void ValidateCustomizationRows(List<CsvCustomizationRow> rows, Dictionary<string, CsvColumnSchema> schema, CsvValidationResult result)
        {
            foreach (var line in rows)
            {
                foreach (var kv in line.Values)
                {
                    var column = kv.Key;
                    var raw = kv.Value;

                    // SerialNumber and GroupName are matched case-insensitively and are never
                    // looked up in the schema.
                    if (column.Equals(nameof(SerialNumber), StringComparison.OrdinalIgnoreCase) ||
                        column.Equals(nameof(GroupName), StringComparison.OrdinalIgnoreCase))
                        continue;

                    // A blank cell means "leave unchanged", so it is neither checked nor reported.
                    if (string.IsNullOrWhiteSpace(raw))
                        continue;

                    if (!schema.TryGetValue(column, out var definition))
                    {
                        result.CsvLineErrors.Add(line.GetError($"Unknown column '{column}'"));
                        continue;
                    }

                    var (success, newValue, errorMessage) = CsvHelpers.TryToConvertValue(definition.Property.PropertyType, raw ?? "");

                    if (!success)
                    {
                        result.CsvLineErrors.Add(line.GetError($"Column '{column}' : {errorMessage}"));
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Rows sharing a serial number update the same clone. A later row overwrites an earlier
        /// row's value for the same column, and GroupName comes from the last row for that serial.
        /// </summary>
        private List<CustomizableProductDataVM> GetAppliedCustomizableProductDataVMs(List<CsvCustomizationRow> rows, Dictionary<string, CsvColumnSchema> schema, CsvValidationResult result)
        {
            // Distinct uses default string equality, so serials differing only by case get
            // separate clones.
            var byDevice = rows
                .Select(r => r.SerialNumber)
                .Distinct()
                .ToDictionary(
                    s => s,
                    s => DeepClone(s) // clone DeepClone() of "this"
                );

            foreach (var row in rows)
            {
                var serial = row.SerialNumber;
                var vm = byDevice[serial];

                vm.GroupName = row.GroupName;

                foreach (var kv in row.Values)
                {
                    var column = kv.Key;
                    var value = kv.Value;

                    if (column.Equals(nameof(SerialNumber), StringComparison.OrdinalIgnoreCase) ||
                        column.Equals(nameof(GroupName), StringComparison.OrdinalIgnoreCase) ||
                        string.IsNullOrWhiteSpace(value))
                        continue;

                    // An unknown column here was already reported by ValidateCustomizationRows, so
                    // it is just skipped.
                    if (!schema.TryGetValue(column, out var columnSchema))
                        continue;

                    ApplyCsvCustomizationValue(vm, columnSchema, value);
                }
            }

            return byDevice.Values.ToList();
        }

        /// <summary>
        /// The same value is converted again, because the validation pass did not keep the
        /// converted values. When the target item does not exist in the clone, or conversion fails,
        /// nothing is written and no flag is set.
        /// </summary>
        private void ApplyCsvCustomizationValue(CustomizableProductDataVM vm, CsvColumnSchema schema, string value)
        {
            var target = ResolveCustomizationTarget(vm, schema.TargetType, schema.TargetKey);
            if (target == null)
                return;

            var (success, v, _) = CsvHelpers.TryToConvertValue(schema.Property.PropertyType, value ?? "");

            if (!success) return;

            schema.Property.SetValue(target, v);
            // Marking the field selected is what lets this CSV value count as selected when the
            // request DTO is built.
            SetSelectionFlag(target, schema.Property);
        }

        /// <summary>
        /// A JSON round trip yields a copy that shares no objects with this instance, so writing to
        /// one device's clone cannot affect the others. Only what System.Text.Json serializes for
        /// this type is carried over.
        /// </summary>
        private CustomizableProductDataVM DeepClone(string serialNumber)
        {
            var clone = JsonSerializer.Deserialize<CustomizableProductDataVM>(JsonSerializer.Serialize(this))!;
            clone.SerialNumber = serialNumber;
            return clone;
        }

        /// <summary>
        /// Child items whose name fields are empty are dropped before mapping; wireless interfaces
        /// need both a physical interface name and a name. A null data argument yields an instance
        /// with all four sections null. SerialNumber and CustomizationVersion keep their defaults.
        /// </summary>
        public static CustomizableProductDataVM MapCustomizableProductData(CustomizableProductDataDTO data, bool isSelectionActivated, bool isCustomizationVersioningActivated, ECustomizationMethod customizationMethod, string groupName)
        {
            var systemData = (data?.CustomizableSystemData is not null) ? SystemDataVM.MapSystemData(data.CustomizableSystemData, isSelectionActivated) : null;
            var wirelessElementsData = data?.CustomizableWirelessElements?
                .Where(we => !string.IsNullOrEmpty(we.Name))
                .Select(cwe =>
                {
                    var wirelessElement = WirelessElementDataVM.MapWirelessElement(cwe, isSelectionActivated);
                    return wirelessElement;
                })
                .ToList();

            var wirelessInterfacesData = data?.CustomizableWirelessInterfaces?
                .Where(wi => !string.IsNullOrEmpty(wi.PhysicalInterfaceName) && !string.IsNullOrEmpty(wi.Name))
                .Select(cwi =>
                {
                    var wirelessInterface = WirelessInterfaceDataVM.MapWirelessInterface(cwi, isSelectionActivated);
                    return wirelessInterface;
                })
                .ToList();

            var networkInterfacesData = data?.CustomizableNetworkInterfaces?
                .Where(ni => !string.IsNullOrEmpty(ni.Name))
                .Select(cni =>
                {
                    var networkInterface = NetworkInterfaceDataVM.MapNetworkInterface(cni, isSelectionActivated);
                    return networkInterface;
                })
                .ToList();

            return new CustomizableProductDataVM()
            {
                IsSelectionActivated = isSelectionActivated,
                IsCustomizationVersioningActivated = isCustomizationVersioningActivated,
                CustomizationMethod = customizationMethod,
                GroupName = groupName,
                CustomizableSystemData = systemData,
                CustomizableWirelessElements = wirelessElementsData,
                CustomizableWirelessInterfaces = wirelessInterfacesData,
                CustomizableNetworkInterfaces = networkInterfacesData
            };
        }

        /// <summary>
        /// type is compared with CsvTargetType member names, and key with item names, using exact
        /// case-sensitive equality. When names repeat, the first matching item is used; an
        /// unrecognized type gives null.
        /// </summary>
        private static object? ResolveCustomizationTarget(CustomizableProductDataVM customizableProductDataVM, string type, string key)
        {
            return type switch
            {
                nameof(CsvTargetType.System) => customizableProductDataVM.CustomizableSystemData,
                nameof(CsvTargetType.WirelessElement) => customizableProductDataVM.CustomizableWirelessElements?.FirstOrDefault(x => x.WirelessElementName == key),
                nameof(CsvTargetType.WirelessInterface) => customizableProductDataVM.CustomizableWirelessInterfaces?.FirstOrDefault(x => x.WirelessInterfaceName == key),
                nameof(CsvTargetType.NetworkInterface) => customizableProductDataVM.CustomizableNetworkInterfaces?.FirstOrDefault(x => x.NetworkInterfaceName == key),
                _ => null
            };
        }

        /// <summary>
        /// With no SelectionFlagName on the attribute, a property named Name gets the flag
        /// IsNameFieldSelected. When the target type has no property of that name, the flag is
        /// silently not set.
        /// </summary>
        private static void SetSelectionFlag(object target, PropertyInfo prop)
        {
            var attr = prop.GetCustomAttribute<CsvFieldAttribute>();
            var selectionFlagName = attr?.SelectionFlagName ?? ("Is" + prop.Name + "FieldSelected");

            target.GetType()
                .GetProperty(selectionFlagName)?
                .SetValue(target, true);
        }

        /// <summary>
        /// Each section is included only when at least one of its items has a selected field, and
        /// then only those items are sent. The lists become dictionaries keyed by item name, so a
        /// repeated name makes ToDictionary throw. updateIndex reaches network interfaces only.
        /// </summary>
        public static CustomizationUpdateRequestDTO BuildCustomizationUpdateRequestDTO(CustomizableProductDataVM customizableProductDataVM, int? updateIndex = null)
        {
            return new CustomizationUpdateRequestDTO()
            {
                SystemCustomization = (customizableProductDataVM.CustomizableSystemData?.HasAnySelectedField() ?? false) ? customizableProductDataVM.CustomizableSystemData?.GetUpdateRequestDTO() : null,
                WirelessElementCustomizations = customizableProductDataVM.CustomizableWirelessElements?.Any(ni => ni.HasAnySelectedField()) is true
                    ? customizableProductDataVM.CustomizableWirelessElements?.Where(we => we.HasAnySelectedField()).ToDictionary(we => we.WirelessElementName, we => we.GetUpdateRequestDTO())
                    : null,
                WirelessInterfaceCustomizations = customizableProductDataVM.CustomizableWirelessInterfaces?.Any(ni => ni.HasAnySelectedField()) is true
                    ? customizableProductDataVM.CustomizableWirelessInterfaces?.Where(we => we.HasAnySelectedField()).ToDictionary(wi => wi.WirelessInterfaceName, wi => wi.GetUpdateRequestDTO())
                    : null,
                NetworkInterfaceCustomizations = customizableProductDataVM.CustomizableNetworkInterfaces?.Any(ni => ni.HasAnySelectedField()) is true
                    ? customizableProductDataVM.CustomizableNetworkInterfaces?.Where(we => we.HasAnySelectedField()).ToDictionary(ni => ni.NetworkInterfaceName, ni => ni.GetUpdateRequestDTO(updateIndex))
                    : null
            };
        }
    }
}
