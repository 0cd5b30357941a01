/*
 * Parses the ASCII header of a firmware image and checks whether an image suits a product.
 * ExtractFirmwareImageHeader calls ReadFirmwareHeader, logs the fields to the console and keeps
 * the header only if the magic is "ALLANOR" and the major header version is 2. ReadFirmwareHeader
 * reads fixed-width fields from offset 0, then rescans the start of the data for a rootfs version
 * token. IsFirmwareCompatible stands apart from parsing: it takes hardware and firmware ids as
 * plain arguments, so callers pass in values taken from the header.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Shared.Tools;

/// <summary>
/// Filled in by ReadFirmwareHeader. FirmwareVersion stays null when no rootfs token is found.
/// </summary>
public class FirmwareImageHeader
{
    public string Magic { get; set; }
    public int HeadMaj { get; set; }
    public int HeadMin { get; set; }
    public int HardId { get; set; }
    public int HardIdMask { get; set; }
    public string FirmwareId { get; set; }
    public string FirmwareVersion { get; set; }
}

public static class FirmwareTools
{
    /// <summary>
    /// Returns null instead of throwing. A null array, too few bytes, or a non-numeric version or
    /// id field makes a constructor or int.Parse throw, and the catch converts that into null.
    /// </summary>
    public static FirmwareImageHeader ExtractFirmwareImageHeader(byte[] firmwareFileData)
    {
        try
        {
            var firmwareImageHeader = ReadFirmwareHeader(firmwareFileData);

            Console.WriteLine($"Magic: {firmwareImageHeader.Magic} " +
                              $"HeadMaj: {firmwareImageHeader.HeadMaj} " +
                              $"HeadMin: {firmwareImageHeader.HeadMin} " +
                              $"HardId: {firmwareImageHeader.HardId} " +
                              $"HardIdMask: {firmwareImageHeader.HardIdMask} " +
                              $"SoftId: {firmwareImageHeader.FirmwareId} ");

            // Validate the magic string
            if (firmwareImageHeader.Magic != "ALLANOR")
            {
                Console.WriteLine("Bad file magic. Magic found: " + firmwareImageHeader.Magic);
                return null;
            }

            // Validate the header version
            if (firmwareImageHeader.HeadMaj != 2)
            {
                Console.WriteLine("Bad header version, header version 2 required");
                return null;
            }
            
            return firmwareImageHeader;
        }
        catch (Exception e)
        {
            Console.WriteLine("Error during validation: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Layout: 7 bytes magic, 2 decimal major, 2 decimal minor, 2 hex hardware id, 2 hex mask, 14
    /// bytes firmware id padded with NUL or space.
    /// </summary>
    private static FirmwareImageHeader ReadFirmwareHeader(byte[] firmwareFileData)
    {
        // Byte offsets: magic 0–6, major 7–8, minor 9–10, hardware id 11–12, mask 13–14, firmware
        // id 15–28. For example, hardware text "1A" parses as hex to 26.
        using (var ms = new MemoryStream(firmwareFileData))
        using (var reader = new BinaryReader(ms))
        {
            FirmwareImageHeader header = new FirmwareImageHeader();
            header.Magic = Encoding.ASCII.GetString(reader.ReadBytes(7));
            // int.Parse with default styles accepts surrounding spaces, so " 2" reads as major
            // version 2.
            header.HeadMaj = int.Parse(Encoding.ASCII.GetString(reader.ReadBytes(2)));
            header.HeadMin = int.Parse(Encoding.ASCII.GetString(reader.ReadBytes(2)));
            header.HardId = int.Parse(Encoding.ASCII.GetString(reader.ReadBytes(2)), NumberStyles.HexNumber);
            header.HardIdMask = int.Parse(Encoding.ASCII.GetString(reader.ReadBytes(2)), NumberStyles.HexNumber);
            header.FirmwareId = Encoding.ASCII.GetString(reader.ReadBytes(14)).Trim('\0', ' ');


            // Optionally, find the firmware version after "EOF"
            ms.Seek(0, SeekOrigin.Begin);
            // The stream is rewound first because the fixed fields have already consumed 29 bytes.
            // ReadBytes returns fewer than 4096 bytes for a shorter file.
            byte[] headerBytes = reader.ReadBytes(4096);
            string headerText = Encoding.ASCII.GetString(headerBytes);
            string[] segments = headerText.Split("EOF");

            // Searches the text after the first "EOF", or all of it when "EOF" is absent. The
            // non-space token after "rootfs" and whitespace, matched case-insensitively, becomes
            // the version; "EOF rootfs 3.2.1" yields "3.2.1".
            var match = Regex.Match(segments.Length > 1 ? segments[1] : headerText, @"rootfs\s+([^\s]+)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                header.FirmwareVersion = match.Groups[1].Value.Trim();
            }

            return header;
        }
    }


    /// <summary>
    /// The hardware check passes when the product id masked by the image mask equals the image
    /// hardware id; mask 0xF0 with product 0x35 gives 0x30, which matches image id 0x30. firmwareId
    /// must be non-null because it is trimmed.
    /// </summary>
    public static bool IsFirmwareCompatible(int firmwareHardId, int firmwareHardIdMask, string firmwareId,
        int productHardId, string productFirmwareId)
    {
        // Check if the firmware hardware description matches this product hardware description
        if ((firmwareHardIdMask & productHardId) != firmwareHardId)
        {
            Console.WriteLine("The downloaded firmware is not compatible with this product");
            return false;
        }
        

        // Check if the firmware description matches this product firmware description
        if (!IsSpecificFirmwareCompatible(productFirmwareId, firmwareId.Trim()))
        {
            Console.WriteLine("The downloaded firmware ID is not compatible with the current firmware");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Comparison is ordinal and case-sensitive. An exact match passes, and the two listed ids are
    /// accepted in place of each other in either direction; localId is not trimmed.
    /// </summary>
    private static bool IsSpecificFirmwareCompatible(string localId, string imgSoftId)
    {
        if (localId == imgSoftId)
        {
            return true;
        }
        
        if (localId == "E2148.AC.1" && imgSoftId == "E2148.MM.1")
        {
            return true;
        }
        
        if (localId == "E2148.MM.1" && imgSoftId == "E2148.AC.1")
        {
            return true;
        }

        return false;
    }
}
