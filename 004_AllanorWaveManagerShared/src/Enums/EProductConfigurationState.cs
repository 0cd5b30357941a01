/*
 * Describes a product's configuration state using None (0) plus powers of two from 1 to 128, so
 * states can be combined bitwise; for example, Valid | HasWarningState gives 5. The enum has no
 * Flags attribute, so ToString on such a combination yields the number rather than member names.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EProductConfigurationState
{
    [Description("None")]
    None = 0,

    [Description("Valid configuration")]
    Valid = 1,

    [Description("New configuration")]
    HasNewConfiguration = 2,

    [Description("Warning configuration")]
    HasWarningState = 4,
    [Description("Missing Allowed Country")]
    MissingAllowedCountry = 8,
    [Description("Missing Regulatory Database File")]
    MissingRegulatoryDatabaseFile = 16,
    [Description("No State")]
    NoState = 32,
    [Description("Not Configured")]
    NotConfigured = 64,
    [Description("Not Defined")]
    NotDefined = 128,
}
