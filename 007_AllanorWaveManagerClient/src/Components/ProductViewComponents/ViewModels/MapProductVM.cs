/*
 * Settable holder pairing a ProductVM with its icon and HTML strings.
 */
namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class MapProductVM
    {
        public ProductVM Product { get; set; }

        public string IconContent { get; set; }

        public string HtmlContent { get; set; }
    }
}
