/*
 * Attaches a colour value, as text, to an enum member; GetTypedBigDataColor returns empty when it
 * is absent.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    public class TypedBigDataColorAttribute : Attribute
    {
        public string TypedBigDataColor { get; set; }

        public TypedBigDataColorAttribute(string someProperty)
        {
            TypedBigDataColor = someProperty;
        }
    }
}
