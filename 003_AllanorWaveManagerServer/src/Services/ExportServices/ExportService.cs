/*
 * Turns a sequence of objects, optionally grouped with IGrouping<string, object>, into HTML, CSV
 * or an Excel workbook written into a caller-supplied MemoryStream. Columns come from the item
 * type's public properties, read by reflection: a DescriptionAttribute gives the header text,
 * ExportVisibilityAttribute(false) hides a property, and DisplayFormatAttribute controls how a
 * value is formatted. Grouped input is walked recursively, and each group key is queued and then
 * written as a separator row just before the next data row, outer keys first. For HTML and CSV,
 * the header is built once from the first data item and kept in a shared layout dictionary under
 * "Thead". The HTML path then fills <%Name%> placeholders in a template file from that dictionary.
 */
using Allanor.WaveManager.Shared.Enums;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Hosting;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Server.Services.ExportServices;

/// <summary>
/// Flat product row used as an export item. Its Description attributes supply the column header
/// texts.
/// </summary>
public class ExportedProductData
{
    [Description("Model")]
    public string Model { get; set; }

    [Description("Identifiant")]
    public string UniqueId { get; set; }

    [Description("SerialNumber")]
    public string SerialNumber { get; set; }

    [Description("Firmware")]
    public string Firmware { get; set; }

    [Description("Version")]
    public string Version { get; set; }

    [Description("IPv4 address")]
    public string IPAddress { get; set; }

    [Description("Description")]
    public string Description { get; set; }

    /// <summary>
    /// Left out of every export column by the visibility attribute, but still set, so the object
    /// carries its group name.
    /// </summary>
    [ExportVisibility(false)]
    public string GroupLabel { get; set; }

    public ExportedProductData(Data.Models.Product product)
    {
        Description = product.Description;
        Firmware = product.FirmwareId;
        // Null when the product has no current status, which gives an empty cell.
        IPAddress = product.CurrentStatus?.DefaultIPAddress;
        Model = product.Model;
        SerialNumber = product.SerialNumber;
        UniqueId = product.Id;
        Version = product.FirmwareVersion;
        // Falls back to "Without group" when the product has no group assignment or the assigned
        // group is null.
        GroupLabel = product.GroupAssignment?.Group?.Name ?? "Without group";
    }

}

public class ExportService
{
    /// <summary>
    /// Used only to locate the HTML template under the content root.
    /// </summary>
    private IWebHostEnvironment env;
    public ExportService(IWebHostEnvironment hostingEnvironment)
    {
        env = hostingEnvironment;
    }
    /// <summary>
    /// Walks the items. A grouping pushes its key and recurses into its members, while any other
    /// item is rendered by CreateData for Html and Csv. The queue is shared across the recursion,
    /// so a group holding only subgroups has its key printed together with its first subgroup's
    /// key, before that subgroup's first row.
    /// </summary>
    void CreateDataRecursive(System.Collections.IEnumerable items, StringBuilder bodyStringBuilder, EExportFormat format, Dictionary<string, string> layoutElements, Queue<string> subHeaders = null)
    {
        foreach (var item in items)
        {
            // Created lazily, so top-level callers pass null. An empty sequence writes nothing and
            // never adds "Thead".
            if (subHeaders == null)
            {
                subHeaders = new Queue<string>();
            }
            if (item is IGrouping<string, object> g)
            {
                subHeaders.Enqueue(g.Key);
                CreateDataRecursive(g, bodyStringBuilder, format, layoutElements, subHeaders);
                continue;
            }
            switch (format)
            {
                case EExportFormat.Html:
                case EExportFormat.Csv:
                    CreateData(format, item, bodyStringBuilder, layoutElements, subHeaders);
                    break;
                case EExportFormat.None:
                    break;
                case EExportFormat.Json:
                    break;
                case EExportFormat.Excel:
                    break;
                case EExportFormat.Xml:
                    break;
                default:
                    break;
            }

        }
    }
    /// <summary>
    /// Builds the header text: an encoded &lt;th&gt; cell per visible property for HTML, and
    /// "name;" per property for CSV. Other formats yield an empty string.
    /// </summary>
    string CreateHeader(IEnumerable<PropertyInfo> props, EExportFormat format)
    {
        StringBuilder bodyStringBuilder = new();
        foreach (var p in props)
        {
            var visiAttribut = p.GetCustomAttribute<ExportVisibilityAttribute>();
            if (visiAttribut is ExportVisibilityAttribute ev && !ev.Visible)
            {
                continue;
            }
            DescriptionAttribute? desc = p.GetCustomAttribute<DescriptionAttribute>();
            switch (format)
            {
                case EExportFormat.None:
                    break;
                case EExportFormat.Json:
                    break;
                case EExportFormat.Excel:
                    break;
                case EExportFormat.Xml:
                    break;
                case EExportFormat.Html:
                    bodyStringBuilder.Append($"<th>{WebUtility.HtmlEncode(desc?.Description ?? p.Name)}</th>");
                    break;
                case EExportFormat.Csv:
                    bodyStringBuilder.Append($"{desc?.Description ?? p.Name};");
                    break;
                default:
                    break;
            }
        }
        return bodyStringBuilder.ToString();
    }
    void CreateData(EExportFormat format, object elmnt, StringBuilder bodyStringBuilder, Dictionary<string, string> layoutElements, Queue<string> subHeaders)
    {
        var props = elmnt.GetType().GetProperties();
        // Only the first rendered item sets the header, so later items of another type keep the
        // first item's columns.
        if (!layoutElements.ContainsKey("Thead"))
        {
            layoutElements.Add("Thead", CreateHeader(props, format));
        }
        // Drains every queued group key, so each key is written once, right before the first data
        // row that follows it.
        while (subHeaders.Count > 0)
        {
            var g = subHeaders.Dequeue();
            switch (format)
            {
                case EExportFormat.Html:
                    bodyStringBuilder.Append($"<tr class=\"group\"><td  colspan={props.Length}>{WebUtility.HtmlEncode(g)}</td></tr>");
                    break;
                case EExportFormat.Csv:
                    // A CSV group line is the key followed by a single ';' and a line break.
                    bodyStringBuilder.Append($"{g};"+Environment.NewLine);
                    break;
                default:
                    break;
            }

        }
        if (format == EExportFormat.Html) bodyStringBuilder.Append("<tr>");
        foreach (PropertyInfo p in props)
        {
            // The value is read before the visibility check, so hidden properties are still
            // evaluated.
            var value = p.GetValue(elmnt);
            var visiAttribut = p.GetCustomAttribute<ExportVisibilityAttribute>(); if (visiAttribut is ExportVisibilityAttribute ev && !ev.Visible)
            {
                continue;
            }
            var dfa = p.GetCustomAttribute<DisplayFormatAttribute>();
            switch (format)
            {
                // Formats other than Html and Csv add no cell.
                case EExportFormat.None:
                    continue;
                case EExportFormat.Json:
                    continue;
                case EExportFormat.Excel:
                    continue;
                case EExportFormat.Xml:
                    continue;
                case EExportFormat.Html:
                    CreateDataHtml(dfa, bodyStringBuilder, value);
                    break;
                case EExportFormat.Csv:
                    CreateDataCsv(dfa, bodyStringBuilder, value);
                    break;

                default:
                    continue;
            }

        }
        switch (format)
        {
            case EExportFormat.Html:
                bodyStringBuilder.Append("</tr>");
                break;
            case EExportFormat.Csv:
                bodyStringBuilder.Append(Environment.NewLine);
                break;
            case EExportFormat.Json:
                break;
            case EExportFormat.Excel:
                break;
            case EExportFormat.Xml:
                break;
            case EExportFormat.None:
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// The template's &lt;%Name%&gt; tokens must match keys of layoutElements; an unknown name
    /// makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public void HtmlExport(MemoryStream ms, System.Collections.IEnumerable items, Data.Models.ClientSetting pref)
    {
        // Header, Footer and Watermark are HTML-encoded, with defaults when the client setting
        // leaves them null. Titre uses the current culture's short date.
        Dictionary<string, string> layoutElements = new()
        {
            { "Titre", "Product_List_"+DateTime.UtcNow.ToShortDateString() },
            { "Header", WebUtility.HtmlEncode(pref.Header ?? "Product List") },
            { "Footer", WebUtility.HtmlEncode(pref.Footer ?? "") },
            { "Watermark", WebUtility.HtmlEncode(pref.Watermark ?? "Wave Manager") }
        };
        // Disposing the writer flushes the text into ms and closes ms as well. With Encoding.UTF8
        // the output starts with a byte order mark.
        using (var writer = new StreamWriter(ms, Encoding.UTF8))
        {
            var path = Path.Combine(env.ContentRootPath, "Services", "ExportServices", "templateExport.html");
            var template = File.ReadAllText(path);
            // Matches tokens such as <%Tbody%> and captures the word between the delimiters.
            Regex regex = new Regex("<%(\\w+)%>");
            var bodyStringBuilder = new StringBuilder();
            // Checks for emptiness by starting an enumeration, so a lazy source is enumerated once
            // here and again during rendering.
            if (items.Cast<object>().Any())
            {
                CreateDataRecursive(items, bodyStringBuilder, EExportFormat.Html, layoutElements);
                var body = bodyStringBuilder.ToString();
                // Any <%Name%> token left in the rows is resolved from the same dictionary before
                // the body is stored as Tbody.
                body = regex.Replace(body, match => layoutElements[match.Groups[1].Value]);
                layoutElements.Add("Tbody", body);
            }
            else
            {
                layoutElements.Add("Tbody", "<H1>No data to display</H1>");
            }
            // Fills the template, including Thead and Tbody added during rendering.
            template = regex.Replace(template, match => layoutElements[match.Groups[1].Value]);
            writer.WriteLine(template);
        }
    }


    /// <summary>
    /// Three cases. With no format attribute, the value is interpolated, so null gives an empty
    /// cell. With an attribute and a null value, the attribute's null display text is used.
    /// Otherwise DataFormatString is applied; for example, "{0:N2}" with 3.5 gives "3.50" under an
    /// English culture.
    /// </summary>
    private void CreateDataHtml(DisplayFormatAttribute? dfa, StringBuilder bodyStringBuilder, object? value)
    {
        if (dfa == null)
        {
            bodyStringBuilder.Append($"<td>{WebUtility.HtmlEncode($"{value}")}</td>");
        }
        else if (value == null)
        {
            bodyStringBuilder.Append(string.Format("<td>{0}</td>", WebUtility.HtmlEncode(dfa.GetNullDisplayText())));
        }
        else
        {
            bodyStringBuilder.Append(string.Format("<td>{0}</td>", WebUtility.HtmlEncode(string.Format(dfa.DataFormatString, value))));
        }
    }

    /// <summary>
    /// Writes the header line, then the body. Every field ends with ';' and values are written
    /// unquoted.
    /// </summary>
    public void CsvExport(MemoryStream ms, System.Collections.IEnumerable items)
    {
        using var writer = new StreamWriter(ms, Encoding.UTF8);
        var bodyStringBuilder = new StringBuilder();
        Dictionary<string, string> layoutElements = new();
        CreateDataRecursive(items, bodyStringBuilder, EExportFormat.Csv, layoutElements);
        // With no items there is no "Thead", and WriteLine(null) writes just a line break.
        writer.WriteLine(layoutElements.GetValueOrDefault("Thead"));
        writer.WriteLine(bodyStringBuilder.ToString());
    }

    /// <summary>
    /// Same three cases as the HTML cell builder, with each field terminated by ';' instead of
    /// wrapped in a cell tag.
    /// </summary>
    private void CreateDataCsv(DisplayFormatAttribute? dfa, StringBuilder bodyStringBuilder, object? value)
    {
        if (dfa == null)
        {
            bodyStringBuilder.Append($"{value};");
        }
        else if (value == null)
        {
            bodyStringBuilder.Append(string.Format("{0};", dfa.GetNullDisplayText()));
        }
        else
        {
            bodyStringBuilder.Append(string.Format(dfa.DataFormatString, value) + ";");
        }
    }

    /// <summary>
    /// Builds a one-sheet workbook named "Products". The relationship id "rId1" must be the same in
    /// Sheet.Id and in AddNewPart, or the sheet does not resolve to its part.
    /// </summary>
    public void ExportExcel(MemoryStream ms, System.Collections.IEnumerable items)
    {
        using SpreadsheetDocument document = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook);
        WorkbookPart workbookPart = document.AddWorkbookPart();
        Workbook workbook = new Workbook();
        // Declares the "r" prefix so the sheet's relationship id attribute is written with it.
        workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
        workbookPart.Workbook = workbook;
        Sheets sheet1 = new Sheets();
        workbook.Append(sheet1);

        Sheet sheet = new Sheet() { Id = "rId1", SheetId = 1, Name = "Products" };
        sheet1.Append(sheet);
        WorksheetPart workSheet = workbookPart.AddNewPart<WorksheetPart>("rId1");
        Worksheet worksheet = new Worksheet();
        SheetData sheetdata = new SheetData();
        // All rows are built into sheetdata before it is attached to the worksheet.
        CreateExcelDataRecursive(items, sheetdata);

        worksheet.Append(sheetdata);
        workSheet.Worksheet = worksheet;

        workbookPart.Workbook.Save();
        // Disposing here writes the package into ms before the rewind. The using declaration
        // disposes it again at the end of scope.
        document.Dispose();

        // Rewinds so the caller reads the workbook from the start.
        ms.Position = 0;
    }
    /// <summary>
    /// Row 1 holds the header and data starts at row 2. The index follows the rows already in the
    /// sheet, so cell references stay distinct across groups.
    /// </summary>
    void CreateExcelDataRecursive(System.Collections.IEnumerable items, SheetData sheetdata, bool hasThead = false, Queue<string> header = null)
    {
        int index = 2;
        foreach (var item in items)
        {
            if (header == null)
            {
                header = new Queue<string>();
            }
            if (item is IGrouping<string, object> g)
            {
                header.Enqueue(g.Key);
                CreateExcelDataRecursive(g, sheetdata, hasThead, header);
                // After a group, the header counts as present if any row exists, so it is not
                // written again.
                hasThead = hasThead || sheetdata.ChildElements.Count > 0;
                index++;
                continue;
            }
            var props = item.GetType().GetProperties();
            if (!hasThead)
            {
                sheetdata.Append(CreateHeaderExcel(props));
                hasThead = true;
            }
            // Each row is appended exactly once, so the next row number is the count plus one. For
            // example, a header and 3 rows give index 5.
            index = sheetdata.ChildElements.Count + 1;
            while (header.Count > 0)
            {
                var r = new Row();
                var subHeader = header.Dequeue();
                // A group key goes in column A with style 2, the same style as the header cells.
                r.Append(CreateCell(subHeader, 2, ("A" + index)));
                sheetdata.Append(r);
                index++;
            }

            var row = new Row();
            // Column letters advance per visible property: A, B, C and so on.
            char column = 'A';
            foreach (PropertyInfo p in props)
            {
                var value = p.GetValue(item);
                var visiAttribut = p.GetCustomAttribute<ExportVisibilityAttribute>(); if (visiAttribut is ExportVisibilityAttribute ev && !ev.Visible)
                {
                    continue;
                }
                var dfa = p.GetCustomAttribute<DisplayFormatAttribute>();
                if (dfa == null)
                {
                    row.Append(CreateCell($"{value}", 1, (column + index.ToString())));
                }
                else if (value == null)
                {
                    // Formatted as on the CSV path, including the trailing ';'.
                    row.Append(CreateCell(string.Format("{0};", dfa.GetNullDisplayText()), 1, (column + index.ToString())));
                }
                else
                {
                    row.Append(CreateCell(String.Format(dfa.DataFormatString, value) + ";", 1, (column + index.ToString())));
                }
                column++;
            }
            sheetdata.Append(row);
            index++;
        }
    }
    /// <summary>
    /// Row 1 header: one style-2 cell per visible property, with the description text or else the
    /// property name.
    /// </summary>
    Row CreateHeaderExcel(IEnumerable<PropertyInfo> props)
    {
        char column = 'A';
        var r = new Row();
        foreach (PropertyInfo p in props)
        {
            var visiAttribut = p.GetCustomAttribute<ExportVisibilityAttribute>();
            if (visiAttribut is ExportVisibilityAttribute ev && !ev.Visible)
            {
                continue;
            }
            DescriptionAttribute? desc = p.GetCustomAttribute<DescriptionAttribute>();
            r.Append(CreateCell(desc?.Description ?? p.Name, 2, (column + 1.ToString())));
            column++;
        }
        return r;
    }
    /// <summary>
    /// Writes the text as an inline string, so no shared string table is needed. Every value,
    /// numbers included, is stored as text.
    /// </summary>
    Cell CreateCell(string text, UInt32 styleIndex, string cellIndex)
    {
        Cell cell1 = new Cell();
        cell1.StyleIndex = styleIndex;
        cell1.DataType = CellValues.InlineString;
        cell1.CellReference = cellIndex;
        InlineString inlineString1 = new();
        Text text1 = new Text();
        text1.Text = text;
        inlineString1.Append(text1);
        cell1.Append(inlineString1);
        return cell1;
    }
}

/// <summary>
/// When a property lacks this attribute it is visible. The header and row builders of all three
/// formats skip it only when Visible is false.
/// </summary>
public class ExportVisibilityAttribute : System.Attribute
{
    public bool Visible { get; set; }
    public ExportVisibilityAttribute(bool visible)
    {
        Visible = visible;
    }
}
