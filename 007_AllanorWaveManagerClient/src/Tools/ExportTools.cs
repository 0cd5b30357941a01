/*
 * Turns a sequence of objects, possibly grouped and nested, into an HTML document or
 * semicolon-separated text held in a MemoryStream. GetHtmlStream and GetCsvStream pass the items
 * to CreateDataRecursive, which walks the groupings, queues their keys and hands each leaf object
 * to CreateData. CreateData reads public properties by reflection, applying
 * ExportVisibilityAttribute, DescriptionAttribute and DisplayFormatAttribute, and writes the
 * pending group keys as separator rows followed by one row for the object. The column header is
 * built once, from the first leaf, and kept in the shared layoutElements dictionary, which
 * GetHtmlStream also uses to fill the placeholders in its template. Pdf takes the same markup path
 * as Html.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Client.Tools
{
    public static class ExportTools
    {
        /// <summary>
        /// Creation of tbody for datatype countain subheaders
        /// </summary>
        private static void CreateDataRecursive(System.Collections.IEnumerable items, StringBuilder bodyStringBuilder, EExportFormat format, Dictionary<string, string> layoutElements, Queue<string> subHeaders = null)
        {
            foreach (var item in items)
            {
                // The queue is created once and passed down, so keys queued at any depth wait for
                // the next leaf item. For nested groups A then B, the first leaf writes A's row,
                // then B's, then its own.
                if (subHeaders == null)
                {
                    subHeaders = new Queue<string>();
                }

                // Through covariance this matches any grouping with string keys and reference-type
                // elements, such as a GroupBy on a string property. Groupings with value-type
                // elements or other key types go to the leaf branch and are exported as objects.
                if (item is System.Linq.IGrouping<string, object>)
                {
                    subHeaders.Enqueue(((System.Linq.IGrouping<string, object>)item).Key);
                    // A group with no items leaves its key in the queue, so that key is written
                    // above the next item from a later group.
                    CreateDataRecursive((System.Collections.IEnumerable)item, bodyStringBuilder, format, layoutElements, subHeaders);
                }
                else
                {
                    // Format values other than these three write nothing for leaf items.
                    switch (format)
                    {
                        case EExportFormat.Csv:
                        case EExportFormat.Pdf:
                        case EExportFormat.Html:
                            CreateData(format, item, bodyStringBuilder, layoutElements, subHeaders);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creation of thead.
        /// </summary>
        private static string CreateHeader(IEnumerable<System.Reflection.PropertyInfo> props, EExportFormat format)
        {
            var headerStringBuilder = new StringBuilder();
            foreach (var prop in props)
            {
                // Properties marked [ExportVisibility(false)] get no header cell. CreateData makes
                // the same test before writing values, which keeps headers and cells aligned.
                var vaa = prop.GetCustomAttribute<ExportVisibilityAttribute>();
                if (vaa != null && !vaa.Visible)
                {
                    continue;
                }

                var desc = prop.GetCustomAttribute<DescriptionAttribute>();
                // Description text is used in place of the property name. In CSV every name is
                // followed by ';', the last one too: Name described as "Device" plus an
                // undescribed Id give "Device;Id;".
                switch (format)
                {
                    case EExportFormat.Pdf:
                    case EExportFormat.Html:
                        headerStringBuilder.Append($"<th>{WebUtility.HtmlEncode(desc?.Description ?? prop.Name)}</th>");
                        break;
                    case EExportFormat.Csv:
                        headerStringBuilder.Append($"{desc?.Description ?? prop.Name};");
                        break;
                }
            }

            return headerStringBuilder.ToString();
        }

        /// <summary>
        /// Retrieves the value of each property of a class depending on the property attributes.
        /// </summary>
        private static void CreateData(EExportFormat format, object elmnt, StringBuilder bodyStringBuilder, Dictionary<string, string> layoutElements, Queue<string> subHeaders)
        {
            // Properties come from each item's runtime type, in the order reflection returns them.
            var propsElmnt = elmnt.GetType().GetProperties();
            // Only the first leaf item builds the header; later items of another type still fill
            // rows but do not change the columns.
            if (!layoutElements.ContainsKey("Thead"))
            {
                layoutElements.Add("Thead", CreateHeader(propsElmnt, format));
            }

            // Drains every key queued since the previous item, so each group label is written
            // once, just before the first item under it.
            while (subHeaders.Count > 0)
            {
                var subheader = subHeaders.Dequeue();
                switch (format)
                {
                    case EExportFormat.Pdf:
                    case EExportFormat.Html:
                        bodyStringBuilder.Append($"<tr class=\"group\"><td  colspan={propsElmnt.Length}>{WebUtility.HtmlEncode(subheader)}</td></tr>");
                        break;

                    case EExportFormat.Csv:
                        // In CSV a group key becomes its own line, with one trailing ';'.
                        bodyStringBuilder.Append(subheader + ";" + Environment.NewLine);
                        break;
                }
            }

            if (format == EExportFormat.Html) bodyStringBuilder.Append("<tr>");

            foreach (var prop in propsElmnt)
            {
                var value = prop.GetValue(elmnt);
                var vaa = prop.GetCustomAttribute<ExportVisibilityAttribute>();
                if (vaa != null && !vaa.Visible) continue;
                var dfa = prop.GetCustomAttribute<DisplayFormatAttribute>();

                switch (format)
                {
                    case EExportFormat.Pdf:
                    case EExportFormat.Html:
                        CreateDataHtml(dfa, bodyStringBuilder, value);
                        break;

                    case EExportFormat.Csv:
                        CreateDataCsv(dfa, bodyStringBuilder, value);
                        break;
                }
            }

            switch (format)
            {
                case EExportFormat.Pdf:
                case EExportFormat.Html:
                    bodyStringBuilder.Append("</tr>");
                    break;

                case EExportFormat.Csv:
                    bodyStringBuilder.Append(Environment.NewLine);
                    break;
            }
        }

        /// <summary>
        /// Generate HTML format stream.
        /// </summary>
        public static System.IO.MemoryStream GetHtmlStream(System.Collections.IEnumerable items, string exportedDataTitle, string header, string footer, string watermark)
        {
            var ms = new System.IO.MemoryStream();
            using (var writer = new System.IO.StreamWriter(ms, Encoding.UTF8))
            {
                // Title, Header and Watermark are HTML-encoded, while Footer is inserted as given
                // and can carry markup. Header falls back to the title without the date, and Title
                // adds today's short date in the current culture.
                var layoutElements = new Dictionary<string, string> { { "Title", WebUtility.HtmlEncode(exportedDataTitle + " - " + System.DateTime.Now.ToShortDateString()) },
                                                                  { "Header", WebUtility.HtmlEncode(header ?? exportedDataTitle)},
                                                                  { "Footer", footer ?? ""},
                                                                  { "Watermark", WebUtility.HtmlEncode(watermark ?? "Wave Manager") }
                };

                // Each <%Name%> token is replaced by the layoutElements entry of that name. The
                // script repeats the watermark text 300 times so that the rotated, fixed overlay
                // covers the page.
                var html = @"<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"" />
    <title><%Title%></title>
</head>
<body>
    <div id=""content"">
        <div class=""header"">
            <h3><%Header%></h3>
        </div>
        <div>
            <table class=""table"">
                <thead>
                    <tr>
                        <%Thead%>
                    </tr>
                </thead>
                <tbody>
                    <%Tbody%>
                </tbody>
            </table>
        </div>
    </div>
    <div class=""footer"" style=""clear:both"">
        <div>
            <%Footer%>
        </div>
    </div>
    <div class='watermark' data-watermark=""<%Watermark%>""></div>
</body>
</html>

<style>
    .header {
        display: flex;
        justify-content: center;
    }

    .table {
        border-collapse: collapse;
        width: 100%;
    }

    .footer {
        padding: 8px;
        display: flex;
        justify-content: center;
        margin-top: 15px;
        position: relative;
    }

    body {
        font-family: Arial;
    }

    .table td, .table th {
        border: 1px solid #ddd;
        padding: 8px;
    }

    .table th {
        padding-top: 12px;
        padding-bottom: 12px;
        text-align: left;
        background-color: #007bff;
        color: white;
    }

    .group {
        background-color: #f4f6f9;
        font-weight: bold;
    }
    .watermark::before {
        position: fixed;
        top: -75%;
        left: -75%;
        display: block;
        transform: rotate(45deg);
        content: attr(data-watermark);
        font-size: 30px;
        opacity: 0.5;
        line-height: 4em;
        letter-spacing: 2px;
        color: #cccccc;
    }

    @media print {
        .watermark {
            display: block !important;
        }
    }
</style>
<script>
	Array.from(document.querySelectorAll('.watermark')).forEach(function(el) {
        el.dataset.watermark = (el.dataset.watermark + ' ').repeat(300);
    });
</script>";
                var r = new Regex(@"<%(\w+)%>");
                var bodyStringBuilder = new StringBuilder();

                // Any() stops at the first element, so this is only an emptiness test.
                if (items.Cast<object>().Any())
                {
                    CreateDataRecursive(items, bodyStringBuilder, EExportFormat.Html, layoutElements);
                    var tbody = bodyStringBuilder.ToString();
                    // Regex.Replace makes a single pass and never rescans the text it inserts, so
                    // the body is expanded on its own before it goes into the template. A token
                    // with no matching key throws KeyNotFoundException.
                    tbody = r.Replace(tbody, m => layoutElements[m.Groups[1].Value]);
                    layoutElements.Add("Tbody", tbody);
                }
                else
                {
                    // The template still contains <%Thead%>, so an entry must exist here, or the
                    // final replace would throw.
                    layoutElements.Add("Thead", "");
                    layoutElements.Add("Tbody", "<H1>No data to display</H1>");
                }

                html = r.Replace(html, m => layoutElements[m.Groups[1].Value]);

                writer.WriteLine(html);
                writer.Flush();
                return ms;
            }
        }

        /// <summary>
        /// Write the column for the Property.
        /// </summary>
        private static void CreateDataHtml(DisplayFormatAttribute dfa, StringBuilder bodyStringBuilder, object value)
        {
            // Without DisplayFormat the value's ToString() is encoded; a null value gives an empty
            // cell.
            if (dfa == null)
            {
                bodyStringBuilder.Append($"<td>{WebUtility.HtmlEncode(value?.ToString())}</td>");
            }
            else
            {
                string text;
                // Only non-null values reach string.Format. A property with DisplayFormat but no
                // DataFormatString therefore throws ArgumentNullException there, while a null
                // NullDisplayText just gives an empty cell.
                if (value == null)
                {
                    text = dfa.GetNullDisplayText();
                }
                else
                {
                    // DataFormatString is used as a composite format, so "{0:N2}" is the form
                    // expected, for example 3.14159 gives "3.14".
                    text = string.Format(dfa.DataFormatString, value);
                }
                // DisplayFormat's HtmlEncode defaults to true; setting it to false lets the
                // formatted text put raw markup into the cell.
                bodyStringBuilder.Append(string.Format("<td>{0}</td>", dfa.HtmlEncode ? WebUtility.HtmlEncode(text) : text));
            }
        }

        /// <summary>
        /// Generate CSV format stream.
        /// </summary>
        public static System.IO.MemoryStream GetCsvStream(System.Collections.IEnumerable items)
        {
            var ms = new System.IO.MemoryStream();
            using (var writer = new System.IO.StreamWriter(ms, Encoding.UTF8))
            {
                var bodyStringBuilder = new StringBuilder();
                var layoutElements = new Dictionary<string, string>();
                // There is no template here, so the header line is read back from layoutElements
                // after the body is built. With no items, Thead is never set, GetValueOrDefault
                // returns null and WriteLine writes an empty line.
                CreateDataRecursive(items, bodyStringBuilder, EExportFormat.Csv, layoutElements);
                writer.WriteLine(layoutElements.GetValueOrDefault("Thead"));
                // Each row already ends with a newline, so WriteLine leaves one blank line at the
                // end.
                writer.WriteLine(bodyStringBuilder.ToString());
                writer.Flush();
                return ms;
            }
        }

        /// <summary>
        /// Write the column for the Property.
        /// </summary>
        private static void CreateDataCsv(DisplayFormatAttribute dfa, StringBuilder bodyStringBuilder, object value)
        {
            if (dfa == null)
            {
                // A null value interpolates as an empty string, which leaves just the ';' and
                // keeps later columns in place.
                bodyStringBuilder.Append($"{value};");
            }
            else
            {
                if (value == null)
                {
                    bodyStringBuilder.Append(string.Format("{0};", dfa.GetNullDisplayText()));
                }
                else
                {
                    // With DataFormatString "{0:0.0}" and 3.14159 the field is "3.1;", using the
                    // current culture's decimal separator.
                    bodyStringBuilder.Append(string.Format(dfa.DataFormatString, value) + ";");
                }
            }
        }
    }
}
