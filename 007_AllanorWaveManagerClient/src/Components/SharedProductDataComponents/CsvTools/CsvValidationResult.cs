/*
 * Collects per-line and file-wide CSV errors; IsValid holds only when both lists are empty.
 */
using System.Collections.Generic;
using System.Linq;


namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools
{
    public class CsvValidationResult
    {
        public List<string> CsvLineErrors { get; set; } = new();
        public List<string> GlobalErrors { get; set; } = new();

        public bool IsValid => !CsvLineErrors.Any() && !GlobalErrors.Any();
    }
}
