/*
 * Tells whether a reference configuration is a file or a template, with None at 0 as the default.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EReferenceConfigurationType
{
    [Description("None")]
    None = 0,

    [Description("Configuration File")]
    ConfigurationFile = 1,

    [Description("Configuration Template")]
    ConfigurationTemplate = 2
}
