/*
 * Parses customization CSV text into rows. The first non-blank line holds the column headers, the
 * second is skipped as a schema line, and each later line becomes one row whose values are keyed
 * by header. The parse as a whole succeeds once the headers include SerialNumber. Problems in a
 * single row, such as an invalid serial number or a missing group, go into that row's
 * FormattingErrors instead of failing the parse. Callers read the returned tuple (success, rows,
 * error) and then check IsValid on each row.
 */
using Allanor.WaveManager.Client.Helpers;
using Allanor.WaveManager.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools
{
    public class CsvCustomizationRow
    {
        public const string SERIAL_NUMBER_COLUMN_NAME  = "SerialNumber";
        public const string GROUP_NAME_COLUMN_NAME     = "GroupName";

        public int LineNumber { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
        public List<string> FormattingErrors { get; set; } = new();

        public string SerialNumber => Get(SERIAL_NUMBER_COLUMN_NAME);
        public string GroupName => Get(GROUP_NAME_COLUMN_NAME);
        public bool IsValid => !FormattingErrors.Any();
        /// <summary>
        /// Header names are compared ignoring case here. Any other column with non-blank text
        /// counts as a customization value.
        /// </summary>
        public bool HasCustomizationValues => Values.Any(v => !v.Key.Equals(SERIAL_NUMBER_COLUMN_NAME, StringComparison.OrdinalIgnoreCase) && !v.Key.Equals(GROUP_NAME_COLUMN_NAME, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(v.Value));


        public string GetError(string error)
        {
            return $"Line {LineNumber} : {error}";
        }

        /// <summary>
        /// Returns null for a missing column. The lookup uses the dictionary's default comparer, so
        /// it matches the header text exactly as written.
        /// </summary>
        public string? Get(string column)
        {
            return Values.TryGetValue(column, out var v) ? v : null;
        }

        public static (bool, List<CsvCustomizationRow>, string?) TryToGetCsvCustomizationRows(string csv, bool isGroupRequiredForCustomization = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(csv))
                    return (false, null, "Invalid empty CSV file");

                // Both \r and \n split lines and empty pieces are dropped, so blank lines are not
                // counted in line numbers.
                var lines = csv
                    .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
                    .ToList();

                // A file with only a header and a schema line, and no data, is also rejected.
                if (lines.Count < 3)
                    return (false, null, "CSV must contain header + schema + data");

                var headers = SplitCsvLine(lines[0]);

                if (!headers.Any(h => h.Equals(SERIAL_NUMBER_COLUMN_NAME, StringComparison.OrdinalIgnoreCase)))
                    return (false, null, "SerialNumber column is required");

                var result = new List<CsvCustomizationRow>();

                for (int i = 2; i < lines.Count; i++)
                {
                    var cols = SplitCsvLine(lines[i]);

                    var row = new CsvCustomizationRow
                    {
                        LineNumber = i + 1
                    };

                    for (int h = 0; h < headers.Count; h++)
                    {
                        var header = headers[h];
                        // A short row gets null for its missing trailing columns. Columns beyond
                        // the headers are dropped, and a repeated header keeps the later value.
                        var value = h < cols.Count ? cols[h] : null;

                        row.Values[header] = value;
                    }

                    // Each row is checked on its own and kept even when invalid, so callers can
                    // list the errors of every line.
                    if(!SerialNumberHelper.IsValidSerialNumber(row.SerialNumber))
                    {
                        row.FormattingErrors.Add(row.GetError($"Valid SerialNumber is required."));
                    }

                    if (isGroupRequiredForCustomization && row.HasCustomizationValues && string.IsNullOrWhiteSpace(row.GroupName))
                    {
                        row.FormattingErrors.Add(row.GetError($"GroupName is required when customization values are specified"));
                    }

                    result.Add(row);
                }

                return (true, result, null);
            }
            catch (Exception e) 
            {
                return (false, null, e.Message);
            }
        }

        /// <summary>
        /// Splits one line on commas outside quotes, and a doubled quote inside quotes yields one
        /// quote. For a,"b,c","d""e" the fields are a, then b,c, then d"e. An empty line yields one
        /// empty field, and a trailing comma adds one more.
        /// </summary>
        private static List<string> SplitCsvLine(string line)
        {
            var result = new List<string>();
            var current = new System.Text.StringBuilder();

            bool inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    result.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            result.Add(current.ToString());

            return result;
        }
    }
}
