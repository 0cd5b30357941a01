/*
 * Defines three enums for update filters: comparison operators, a logical joiner whose only member
 * is And, and the network interface fields a condition can name.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EUpdateFilterConditionalOperator
{
    [Description("Equals")]
    Equals = 1,

    [Description("Not Equals")]
    NotEquals = 2,

    [Description("Contains")]
    Contains = 3,

    [Description("Greater Than")]
    GreaterThan = 4,

    [Description("Less Than")]
    LessThan = 5,
    /// <summary>
    /// The values are explicit and out of order: EqualsIgnoreCase is 10 and Or is 7, leaving 6, 8
    /// and 9 unused. A new operator must not reuse 7 or 10.
    /// </summary>
    [Description("Equals Ignore Case")]
    EqualsIgnoreCase = 10,
    [Description("Or")]
    Or = 7,
}

public enum EUpdateFilterLogicalOperator
{
    [Description("And")]
    And = 1,

}

/// <summary>
/// Keys 1 to 5 share their names and numbers with EUpdateWirelessElementFilterKey; keys 6 to 9 are
/// address settings.
/// </summary>
public enum EUpdateNetworkInterfaceFilterKey
{
    [Description("Id")]
    Id = 1,

    [Description("State")]
    State = 2,

    [Description("ProductId")]
    ProductId = 3,

    [Description("Name")]
    Name = 4,

    [Description("Label")]
    Label = 5,

    [Description("IPv4 Mode")]
    IPv4Mode = 6,

    [Description("IPv4 Address")]
    IPv4Address = 7,

    [Description("IPv6 Mode")]
    IPv6Mode = 8,

    [Description("IPv6 Address")]
    IPv6Address = 9
}
