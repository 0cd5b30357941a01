/*
 * Selects SNMP version 1, 2 or 3, each stored as its own number.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESnmpVersion
{
    [Description("Version 1")]
    Version1 = 1,

    [Description("Version 2")]
    Version2 = 2,

    [Description("Version 3")]
    Version3 = 3
}
