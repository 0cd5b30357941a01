/*
 * Wi-Fi channel widths, each paired with a display Description and a string value in its
 * ChannelWidth attribute.
 */
using System.ComponentModel;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.Enums
{
    /// <summary>
    /// Element attribute that defines a channel width.
    /// </summary>
    public enum EChannelWidth
    {
        /// <summary>
        /// None has an empty description and a ChannelWidth of "0", and CsvIgnore marks it, as with
        /// EBand.Unknown.
        /// </summary>
        [Description("")]
        [ChannelWidth("0")]
        [CsvIgnore]
        None = 0,
        /// <summary>
        /// Members of the 20 MHz class carry "4" (HT20, VHT20, HET20), and the 40 MHz ones carry
        /// "8", whether below, above or plain.
        /// </summary>
        [Description("HT-20 MHZ")]
        [ChannelWidth("4")]
        HT20 = 1,
        [Description("HT-40 MHZ Below")] 
        [ChannelWidth("8")]
        HT40_Below = 2,
        [Description("HT-40 MHZ Above")] 
        [ChannelWidth("8")]
        HT40_Above =3,
        [Description("HT-40 MHZ")] 
        [ChannelWidth("8")]
        HT40 = 4,
        [Description("VHT-20 MHZ")]
        [ChannelWidth("4")]
        VHT20 = 5,
        [Description("VHT-40 MHZ")]
        [ChannelWidth("8")]
        VHT40 = 6,
        /// <summary>
        /// The 80 and 80+80 MHz members both carry "16", so the attribute alone cannot tell VHT80
        /// from VHT80_80, or HE80 from HE80_80.
        /// </summary>
        [Description("VHT-80 MHZ")]
        [ChannelWidth("16")]
        VHT80 = 7,
        [Description("VHT-80_80 MHZ")]
        [ChannelWidth("16")]
        VHT80_80 = 8,
        /// <summary>
        /// The 160 MHz members carry "32". The attribute holds a string, so it must be parsed
        /// before any arithmetic.
        /// </summary>
        [Description("VHT-160 MHZ")]
        [ChannelWidth("32")]
        VHT160 = 9,
        [Description("HE-20 MHZ")] 
        [ChannelWidth("4")]
        HET20 = 10,
        [Description("HE-40 MHZ")]
        [ChannelWidth("8")]
        HE40 = 11,
        [Description("HE-80 MHZ")]
        [ChannelWidth("16")]
        HE80 = 12,
        [Description("HE-80_80 MHZ")]
        [ChannelWidth("16")]
        HE80_80 = 13,
        [Description("HE-160 MHZ")]
        [ChannelWidth("32")]
        HE160 = 14
    }
}
