using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
    /// <summary>
    /// Element attribute that defines a radio frequency band.
    /// </summary>
    public enum EBand
    {
        /// <summary>
        /// Unknown is 0, the default of an unset field, and CsvIgnore leaves it out of CSV output.
        /// </summary>
        [Description("Unknown")]
        [CsvIgnore]
        Unknown = 0,
        [Description("Band 2.4")]
        Band24 = 1,
        [Description("Band 5")]
        Band5 = 2,
        [Description("Band 6")]
        Band6 = 3,
    }
}
