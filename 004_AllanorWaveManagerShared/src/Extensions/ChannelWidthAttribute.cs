/*
 * Attaches a channel width, kept as text, to an enum member; GetChannelWidthNumber reads it back.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.Extensions
{
    public class ChannelWidthAttribute : Attribute
    {
        public string ChannelWidthNumber { get; set; }

        public ChannelWidthAttribute(string someProperty)
        {
            ChannelWidthNumber = someProperty;
        }
    }
}
