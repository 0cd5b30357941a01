// Stand-in for the MacAddressVendorLookup package (not served here): the members MacAddressTools calls,
// reading a small tab-separated table "OUI<TAB>Organization" that ships as an embedded resource.
using System.Net.NetworkInformation;
using System.Reflection;

namespace MacAddressVendorLookup;

public class MacVendorInfo
{
    public string Organization { get; init; }
}

public static class ManufBinResource
{
    public static Task<Stream> GetStream() =>
        Task.FromResult(Assembly.GetExecutingAssembly().GetManifestResourceStream("manuf.txt"));
}

public class MacVendorBinaryReader
{
    internal readonly Dictionary<string, MacVendorInfo> Vendors = new();

    public async Task Init(Stream stream)
    {
        using var reader = new StreamReader(stream, leaveOpen: true);
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            var parts = line.Split('\t', 2);
            if (parts.Length == 2)
                Vendors[parts[0].Trim().ToUpperInvariant()] = new MacVendorInfo { Organization = parts[1].Trim() };
        }
    }
}

public class AddressMatcher
{
    private readonly MacVendorBinaryReader _reader;

    public AddressMatcher(MacVendorBinaryReader reader) => _reader = reader;

    public MacVendorInfo FindInfo(PhysicalAddress address)
    {
        var bytes = address.GetAddressBytes();
        if (bytes.Length < 3)
            return null;
        // In this stub only the first three octets are matched, whereas the package's matcher also
        // finds vendors registered under longer prefixes.
        return _reader.Vendors.GetValueOrDefault(Convert.ToHexString(bytes, 0, 3));
    }
}
