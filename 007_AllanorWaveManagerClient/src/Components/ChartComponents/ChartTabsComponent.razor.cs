/*
 * Chart tab identifiers spaced by tens, with None as zero and a Description giving each tab a
 * readable name.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public enum EChartTab
{
    [Description("None")]
    None = 0,
    [Description("WiFi")]
    Wireless = 10,
    [Description("Cellular")]
    Cellular = 20,
    [Description("Bandwidth")]
    Bandwidth = 30
}
