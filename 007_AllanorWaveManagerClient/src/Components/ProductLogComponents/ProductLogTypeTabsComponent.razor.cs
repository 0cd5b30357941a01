/*
 * Kinds of product log, with None as the zero default and an empty description.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents;

public enum EProductLogType
{
    [Description("")]
    None = 0,
    [Description("WaveManager logs")]
    WmLog = 1,
    [Description("Syslogs")]
    Syslog = 2
}
