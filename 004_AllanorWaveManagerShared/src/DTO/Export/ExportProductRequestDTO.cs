/*
 * Describes a product export request: output format, whether groups are included, and which
 * product ids.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Export;

public class ExportProductRequestDTO
{
    public EExportFormat Eformat { get; set; }
    public bool WithGroup { get; set; }
    public string[] ProductIds { get; set; }
}
