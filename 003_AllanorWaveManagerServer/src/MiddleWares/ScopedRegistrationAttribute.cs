/*
 * Defines a marker attribute with no properties, so only its presence carries meaning.
 */
namespace Allanor.WaveManager.Server.MiddleWares
{
    public class ScopedRegistrationAttribute : Attribute
    {
        public ScopedRegistrationAttribute()
        {
        }
    }
}
