using MacAddressVendorLookup;
using System.Net.NetworkInformation;

namespace Allanor.WaveManager.Shared.Tools;

public static class MacAddressTools
{
    /// <summary>
    /// Removes spaces and colons only; hyphen separators are kept.
    /// </summary>
    public static string GetFormattedIdFrmMacAddress(string macAddress)
    {
        return macAddress.Replace(" ", "").Replace(":", "");
    }

    /// <summary>
    /// Loads the vendor database on every call and blocks on its async loading, so each lookup pays
    /// the full load cost.
    /// </summary>
    public static string GetMacAddressVendor(string macAddress)
    {
        var provider = new MacVendorBinaryReader();
        using (var stream = ManufBinResource.GetStream().Result)
        {
            // Caution: Init is async. It runs in the background as a task.
            // PhysicalAddressMatcher will wait for the task to finish before fulfills their queries.
            provider.Init(stream).Wait();
        }

        // Unparsable addresses and unknown vendors both yield an empty string.
        if (PhysicalAddress.TryParse(macAddress, out var physicalAddress))
        {
            var matcher = new AddressMatcher(provider);
            var vendorInfo = matcher.FindInfo(physicalAddress);
            Console.WriteLine($"MAC Address: {macAddress} [Vendor: {vendorInfo?.Organization}]");
            return vendorInfo?.Organization ?? string.Empty;
        }
        else
        {
            return string.Empty;
        }
    }
}
