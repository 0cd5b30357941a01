/*
 * Lists print or export formats with display labels, numbered implicitly 0 to 3.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EPrintFormat {
    [Description("CSV")]
    csv,

    [Description("Html")]
    html,

    [Description("Pdf")]
    pdf,

    [Description("Xlsx (Excel)")]
    xlsx
}
