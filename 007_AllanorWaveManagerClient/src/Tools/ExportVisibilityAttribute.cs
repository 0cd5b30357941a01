/*
 * Marks a property that export headers and cells skip when Visible is false.
 */
namespace Allanor.WaveManager.Client.Tools
{
    public class ExportVisibilityAttribute : Attribute
    {
        public bool Visible { get; set; }

        public ExportVisibilityAttribute(bool visible)
        {
            Visible = visible;
        }
    }
}
