/*
 * Marks fields only and carries no data; only its presence can be tested.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CsvIgnoreAttribute : Attribute
    {
        public CsvIgnoreAttribute()
        {
        }
    }
}
