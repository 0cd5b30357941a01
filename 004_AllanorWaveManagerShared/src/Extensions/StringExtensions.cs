/*
 * Parses a string as int with Convert.ToInt32: null gives 0, and non-numeric text throws
 * FormatException.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    public static class StringExtensions
    {
        public static int ToInt32(this string val)
        {
            return Convert.ToInt32(val);
        }

    }
}
