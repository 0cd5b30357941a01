/*
 * Tags a temporary file by content: firmware, a reference configuration file or template, or a
 * big-data archive, with None at 0 as the default.
 */
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ETemporaryFileType
{
    [Description("None")]
    None = 0,

    [Description("Firmware")]
    Firmware = 1,

    [Description("Reference Configuration File")]
    ReferenceConfigurationFile = 2,

    [Description("Reference Configuration Template")]
    ReferenceConfigurationTemplate = 3,

    [Description("BigData Archive")]
    BigDataArchive = 4,
}
