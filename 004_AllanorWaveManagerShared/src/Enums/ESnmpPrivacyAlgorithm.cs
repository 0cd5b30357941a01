/*
 * Picks the SNMP privacy cipher, numbered 2 to 4; AES128 is labelled plain AES.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESnmpPrivacyAlgorithm
{
    [Description("AES")]
    AES128 = 2,

    [Description("AES-192")]
    AES192 = 3,

    [Description("AES-256")]
    AES256 = 4,
}
