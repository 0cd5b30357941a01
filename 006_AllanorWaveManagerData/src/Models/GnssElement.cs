/*
 * Element subtype whose configuration comparison and update only act when the other element is
 * also a GnssElement.
 */
namespace Allanor.WaveManager.Data.Models
{
    public class GnssElement : Element
    {
        public override bool IsConfigurationEquals(Element element)
        {
            // An element of another type never compares equal, whatever the base comparison would
            // say.
            return element is GnssElement && base.IsConfigurationEquals(element);
        }

        public override void UpdateConfiguration(Element element)
        {
            // Any other element kind is ignored, leaving this configuration unchanged.
            if (element is not GnssElement)
                return;

            base.UpdateConfiguration(element);
        }
    }
}
