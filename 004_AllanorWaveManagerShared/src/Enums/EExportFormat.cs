/*
 * Names export formats by number, with None as 0 and an empty label. The values jump from 0 to 10,
 * 20 and 30, then run 31 to 34, so a new format must avoid those numbers.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EExportFormat
{
    [Description("")]
    None = 0,

    [Description("CSV")]
    Csv = 10,

    [Description("PDF")]
    Pdf = 20,

    [Description("HTML")]
    Html = 30,
    [Description("Excel")]
    Excel = 31,
    [Description("JSON")]
    Json = 32,
    [Description("XML")]
    Xml = 33,
    [Description("ODT")]
    Odt = 34,
}
