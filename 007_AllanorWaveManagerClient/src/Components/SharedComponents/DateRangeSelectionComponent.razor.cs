/*
 * Date range choices spaced by tens. The values are identifiers rather than durations, and
 * personnalised, the only member without a Description, comes after all.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.SharedComponents;

public enum ERangeDate
{
    [Description("30 last minutes")]
    lasthalfhour = 10,
    [Description("Last hour")]
    lasthour = 20,
    [Description("3 last hours")]
    lasttreehours = 30,
    [Description("6 last hours")]
    lastsixhours = 40,
    [Description("12 last hours")]
    lasttwelvehours = 50,
    [Description("24 last hours")]
    today = 60,
    [Description("All")]
    all = 70,
    personnalised = 80
}
