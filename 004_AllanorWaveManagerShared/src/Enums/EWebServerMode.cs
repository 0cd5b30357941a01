/*
 * Selects which protocols the web server serves: none (0, the default), HTTP only, HTTPS only or
 * both.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EWebServerMode
{
    [Description("None")]
    None = 0,

    [Description("Only HTTP")]
    OnlyHttp = 1,

    [Description("Only HTTPS")]
    OnlyHttps = 2,

    [Description("HTTP/HTTPS")]
    MixedHttpHttps = 3,
}
