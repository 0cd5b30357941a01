/*
 * Carries the outcome of a CSV customization import: either a list of product view models or a
 * validation result that holds the errors. Fail and Success build these two shapes.
 * ValidateCustomizableProductDataVMs adds each item's validation messages to the global errors of
 * a shared result.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.Extensions.Localization;
using System.Reflection;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools
{
    /// <summary>
    /// Links a CSV column name to a reflected property, together with a target type, a target key
    /// and the value currently read for that column.
    /// </summary>
    public class CsvColumnSchema
    {
        public string ColumnName { get; set; } = null!;
        public PropertyInfo Property { get; set; } = null!;

        public string TargetType { get; set; } = null!;
        public string TargetKey { get; set; } = null!;

        public object? CurrentValue { get; set; }
    }

    public class CsvCustomizationImportResult
    {
        public List<CustomizableProductDataVM>? CustomizableProductDataVMs { get; set; }

        /// <summary>
        /// True only when the validation result is valid and at least one view model is present, so
        /// a Success built with an empty list still reports false.
        /// </summary>
        public bool IsValid => Result?.IsValid == true && CustomizableProductDataVMs?.Any() == true;

        public CsvValidationResult Result { get; set; } = null!;

        public static CsvCustomizationImportResult Fail(
            CsvValidationResult result,
            string? globalError = null)
        {
            // Whitespace-only messages are dropped, and the caller's result object is itself
            // mutated before being wrapped.
            if (!string.IsNullOrWhiteSpace(globalError))
                result.GlobalErrors.Add(globalError);

            return new()
            {
                Result = result
            };
        }

        public static CsvCustomizationImportResult Success(
            List<CustomizableProductDataVM> customizableProductDataVMs) => new()
            {
                Result = new CsvValidationResult(),
                CustomizableProductDataVMs = customizableProductDataVMs
            };

        public static void ValidateCustomizableProductDataVMs(
            List<CustomizableProductDataVM> customizableProductDataVMs,
            CsvValidationResult result,
            IStringLocalizer localize)
        {
            foreach(var customizableProductDataVM in customizableProductDataVMs)
            {
                var ve = customizableProductDataVM.ValidateManualData(localize);

                // Appends to the existing global errors rather than replacing them, and prefixes
                // each message with the item's serial number, e.g. "Serial number 42: <message>".
                result.GlobalErrors.AddRange(ve.Select(v => $"Serial number {customizableProductDataVM.SerialNumber}: {v.ErrorMessage}"));
            } 
        }
    }
}
