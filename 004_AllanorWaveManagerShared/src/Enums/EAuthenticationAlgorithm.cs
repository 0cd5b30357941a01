/*
 * Lists the authentication algorithms used by the SNMP settings. Each carries a Description
 * attribute with its display text, such as "SHA-256".
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EAuthenticationAlgorithm
{
    [Description("None")]
    None,
    [Description("MD5")]
    MD5,
    [Description("SHA-1")]
    SHA1,
    [Description("SHA-256")]
    SHA256,
    [Description("SHA-384")]
    SHA384,
    [Description("SHA-512")]
    SHA512
}
