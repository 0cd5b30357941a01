/*
 * Defines advanced filter tags for IP address, DHCP flag and serial number. Each fixes its tag id
 * and property name and keeps the base case-insensitive substring match, so a DHCP value of "true"
 * matches the bool's string form.
 */
namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ProductIPAdressFilterTag : FilterTag
    {
        public ProductIPAdressFilterTag(string value) : base("ProductIPAdressFilterTag", "IPAddress", value) { }
    }
    public class ProductDhcpFilterTag : FilterTag
    {
        public ProductDhcpFilterTag(string value) : base("ProductDhcpFilterTag", "IsDhcpEnabled", value) { }
    }
    public class ProductSerialNumberFilterTag : FilterTag
    {
        public ProductSerialNumberFilterTag(string value) : base("ProductSerialNumberFilterTag", "SerialNumber", value) { }
    }
}
