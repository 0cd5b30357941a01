/*
 * Handles two archive formats for reference configurations. A gzip-compressed tar of a device file
 * system is scanned for its etc/config/product and etc/config/ack_firmware files, and their
 * UCI-style option and list lines give the product code, firmware version and compatible product
 * codes. Separately, a template is packed into and unpacked from an in-memory ZIP under fixed
 * entry names. The ZIP holds the base configuration bytes, a metadata JSON text and an optional
 * customizable-data JSON text. Both public read methods return null instead of throwing when input
 * cannot be parsed; the packing method does not catch errors.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Tools;

/// <summary>
/// Result of the tar scan. The scan fills ProductCode, FirmwareVersion and CompatibleProductCodes
/// and leaves Version and Hash unset.
/// </summary>
public class ReferenceConfigurationMetaData
    {
        public string Version { get; set; }
        public string Hash { get; set; }
        public int ProductCode { get; set; }
        public string FirmwareVersion { get; set; }
        public List<int> CompatibleProductCodes { get; set; }
    }

    /// <summary>
    /// In-memory form of a template ZIP. Each property maps to one fixed entry name, and on
    /// extraction a missing entry leaves its property null.
    /// </summary>
    public class ReferenceConfigurationTemplateArchive
    {
        public byte[] BaseConfiguration { get; set; }
        public string Metadata { get; set; }
        public string CustomizableData { get; set; }
    }

    public static class ReferenceConfigurationTools
    {
        
        public static int REFERENCE_CONFIGURATION_PRESIGNED_URL_EXPIRATION_S = 60;
        public static int REFERENCE_CONFIGURATION_TEMPLATE_TMP_FILE_EXPIRATION_M = 60;

        
        public static string REFERENCE_CONFIGURATION_TEMPLATE_BASE_CONFIGURATION_FILENAME = "base_configuration.bin";
        public static string REFERENCE_CONFIGURATION_TEMPLATE_CUSTOMIZABLE_DATA_FILENAME = "customizable_data.json";
        public static string REFERENCE_CONFIGURATION_TEMPLATE_METADATA_FILENAME = "metadata.json";
        
        
        
        
        /// <summary>
        /// Expects a gzip-compressed tar. Returns null when decompression or tar reading fails,
        /// when either config file is absent, or when product_id is missing or not an integer. A
        /// missing firmware_version still yields metadata, with FirmwareVersion null.
        /// </summary>
        public static ReferenceConfigurationMetaData ExtractReferenceConfigurationFileMetadata(byte[] configurationFileData)
        {
            try
            {
                string productConfigContent = null;
                string firmwareConfigContent = null;

                using (var gzipStream = new GZipStream(new MemoryStream(configurationFileData), CompressionMode.Decompress))
                using (var tarReader = new TarReader(gzipStream))
                {
                    TarEntry entry;
                    while ((entry = tarReader.GetNextEntry()) != null)
                    {
                        // A failure while reading one entry only skips that entry, and the loop
                        // goes on with the next.
                        try
                        {
                            // Directories and other entries without data have no stream. The data
                            // must be copied here, before the next GetNextEntry call, because the
                            // reader walks the forward-only gzip stream and moves past this
                            // entry's bytes.
                            if (entry.DataStream == null)
                                continue;
                            
                            // Backslashes become slashes, so archives with Windows separators
                            // match the same suffixes. Matching is by case-insensitive suffix, so
                            // any directory prefix is accepted, and a later matching entry
                            // replaces an earlier one.
                            string normalizedEntryName = entry.Name.Replace("\\", "/");

                            using (var memoryStream = new MemoryStream())
                            {
                                entry.DataStream.CopyTo(memoryStream);
                                string contentText = Encoding.UTF8.GetString(memoryStream.ToArray());

                                if (normalizedEntryName.EndsWith("etc/config/product", StringComparison.OrdinalIgnoreCase))
                                {
                                    productConfigContent = contentText;
                                }
                                if (normalizedEntryName.EndsWith("etc/config/ack_firmware", StringComparison.OrdinalIgnoreCase))
                                {
                                    firmwareConfigContent = contentText;
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                        }
                    }
                }


                if (productConfigContent == null || firmwareConfigContent == null)
                    return null;
                    
                // Extract main product_id
                string productCodeStr = ExtractUciOption(productConfigContent, "product_id");
                
                // Extract the compatible ids list
                var rawCompatibleIds = ExtractUciListOptions(productConfigContent, "product_compatible");
                
                string firmwareVersion = ExtractUciOption(firmwareConfigContent, "firmware_version");


                // int.TryParse also fails on null, so a product file without product_id ends here.
                if (!int.TryParse(productCodeStr, out int productCode))
                    return null;


                // Return completed metadata, including the list of equivalent IDs
                return new ReferenceConfigurationMetaData
                {
                    ProductCode = productCode,
                    FirmwareVersion = firmwareVersion,
                    CompatibleProductCodes = ParseCompatibleCodes(productCode, rawCompatibleIds),
                };
            }
            catch(Exception ex)
            {
                return null;
            }
        }

        
        /// <summary>
        /// Returns the value from the first line that starts with "option " and contains optionName
        /// anywhere in it, or null if there is none. The line is split at single spaces into at
        /// most three parts, and quotes are stripped from both ends of the third. For example,
        /// option product_id '3001' gives 3001. Trim also removes a trailing carriage return, so
        /// CRLF files give the same result.
        /// </summary>
        private static string ExtractUciOption(string configContent, string optionName)
        {
            try
            {
                string[] lines = configContent.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines)
                {
                    var trimmedLine = line.Trim();
                    
                    if (trimmedLine.StartsWith("option ") && trimmedLine.Contains(optionName))
                    {
                        string[] parts = trimmedLine.Split(new[] { ' ' }, 3); // option <name> <'value'>

                        if (parts.Length == 3)
                        {
                            return parts[2].Trim(new[] { '\'', '"' });
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        
        /// <summary>
        /// Collects values for optionName from two forms: each "list &lt;name&gt; &lt;value&gt;"
        /// line adds one value, and an "option &lt;name&gt; &lt;value&gt;" line adds each
        /// space-separated word of its value. Unlike ExtractUciOption, the name must match exactly
        /// and be followed by a space. For list product_compatible '3008' followed by option
        /// product_compatible '3001 3008', the result is 3008, 3001, 3008. With no match the list
        /// is empty, not null.
        /// </summary>
        private static List<string> ExtractUciListOptions(string configContent, string optionName)
        {
            var list = new List<string>();
            
            string[] lines = configContent.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                if (trimmedLine.StartsWith("list " + optionName + " "))
                {
                    string[] parts = trimmedLine.Split(new[] { ' ' }, 3); // list <name> <'value'>
                    if (parts.Length == 3)
                    {
                        string value = parts[2].Trim(new[] { '\'', '"' });
                        list.Add(value);
                    }
                }
                
                if (trimmedLine.StartsWith("option " + optionName + " "))
                {
                    string[] parts = trimmedLine.Split(new[] { ' ' }, 3); // option <name> <'value'>
                    if (parts.Length == 3)
                    {
                        // Extracted value is a single string with spaces (e.g., '3001 3008')
                        string rawValue = parts[2].Trim(new[] { '\'', '"' });
                        
                        // Split the single raw string into individual number strings
                        var individualValues = rawValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        
                        // Add them to the clean list
                        list.AddRange(individualValues);
                    }
                }
                
            }
            return list;
        }
        
        /// <summary>
        /// Puts productCode first, then appends each value that parses as an int, skipping the rest
        /// and keeping duplicates. For example, productCode 3001 with 3008, x, 3001 gives 3001,
        /// 3008, 3001.
        /// </summary>
        private static List<int> ParseCompatibleCodes(int productCode, List<string> rawValues)
        {
            var codes = new List<int>
                        {
                            productCode
                        };
            foreach (var value in rawValues)
            {
                if (int.TryParse(value, out int code))
                {
                    codes.Add(code);
                }
            }
            return codes;
        }
        
        
        
        /// <summary>
        /// Packs the template into a ZIP and returns its bytes. BaseConfiguration must not be null,
        /// because its Length is read. The base configuration and metadata entries are always
        /// written, and a null Metadata gives an empty entry. customizable_data.json is left out
        /// when CustomizableData is null, empty or whitespace, so after a round trip that property
        /// comes back null.
        /// </summary>
        public static byte[] CreateAndGetCompressedReferenceConfigurationTemplateArchive(ReferenceConfigurationTemplateArchive referenceConfigurationArchive)
        {
            // Use a MemoryStream as the destination for the ZIP archive
            using (MemoryStream archiveMemoryStream = new MemoryStream())
            {
                // ZipArchiveMode.Create: We are building a new archive in the memory stream
                using (ZipArchive archive = new ZipArchive(archiveMemoryStream, ZipArchiveMode.Create, true))
                {
                    // --- A. Add base_configuration (Raw Bytes) ---
                    ZipArchiveEntry entryBaseCfg = archive.CreateEntry(REFERENCE_CONFIGURATION_TEMPLATE_BASE_CONFIGURATION_FILENAME, CompressionLevel.Optimal);
                    
                    using (Stream entryStream = entryBaseCfg.Open())
                    {
                        // Write the raw byte array directly
                        entryStream.Write(referenceConfigurationArchive.BaseConfiguration, 0, referenceConfigurationArchive.BaseConfiguration.Length);
                    }

                    // --- B. Add Metadata (Json) ---
                    ZipArchiveEntry entryMetadata = archive.CreateEntry(REFERENCE_CONFIGURATION_TEMPLATE_METADATA_FILENAME, CompressionLevel.Optimal);

                    using (StreamWriter writer = new StreamWriter(entryMetadata.Open(), Encoding.UTF8))
                    {
                        string json = referenceConfigurationArchive.Metadata;
                        writer.Write(json);
                    }

                    // --- C. Add CustomizableData (Json) ---
                    // Check for null/empty string
                    if (!string.IsNullOrWhiteSpace(referenceConfigurationArchive.CustomizableData))
                    {
                        ZipArchiveEntry entryData = archive.CreateEntry(REFERENCE_CONFIGURATION_TEMPLATE_CUSTOMIZABLE_DATA_FILENAME, CompressionLevel.Optimal);
                    
                        using (StreamWriter writer = new StreamWriter(entryData.Open(), Encoding.UTF8))
                        {
                            writer.Write(referenceConfigurationArchive.CustomizableData);
                        }
                    }
                }
                
                // ZipArchive is disposed here, flushing all data to archiveMemoryStream
                return archiveMemoryStream.ToArray();
            }
        }
        
        
        

        /// <summary>
        /// Reverses the packing method: it looks up each entry by its exact name and copies it into
        /// the matching property. Absent entries stay null instead of causing a failure, extra
        /// entries are ignored, and input that is not a valid ZIP returns null.
        /// </summary>
        public static ReferenceConfigurationTemplateArchive ExtractCompressedReferenceConfigurationTemplateArchive(byte[] compressedData)
        {
            try
            {
                var referenceConfigurationArchive = new ReferenceConfigurationTemplateArchive();
                
                using (MemoryStream memoryStream = new MemoryStream(compressedData))
                using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Read))
                {
                    // --- 1. Extract base_configuration (binary) ---
                    ZipArchiveEntry entryBaseCfg = archive.GetEntry(REFERENCE_CONFIGURATION_TEMPLATE_BASE_CONFIGURATION_FILENAME);
                    if (entryBaseCfg != null)
                    {
                        using (Stream entryStream = entryBaseCfg.Open())
                        using (MemoryStream binMem = new MemoryStream())
                        {
                            entryStream.CopyTo(binMem);
                            referenceConfigurationArchive.BaseConfiguration = binMem.ToArray();
                        }
                    }

                    // --- 2. Extract metadata (JSON) ---
                    ZipArchiveEntry entryMetadata = archive.GetEntry(REFERENCE_CONFIGURATION_TEMPLATE_METADATA_FILENAME);
                    if (entryMetadata != null)
                    {
                        using (StreamReader reader = new StreamReader(entryMetadata.Open(), Encoding.UTF8))
                        {
                            referenceConfigurationArchive.Metadata = reader.ReadToEnd();
                        }
                    }

                    // --- 3. Extract customizable_data (JSON) ---
                    ZipArchiveEntry entryCustomizableData = archive.GetEntry(REFERENCE_CONFIGURATION_TEMPLATE_CUSTOMIZABLE_DATA_FILENAME);
                    if (entryCustomizableData != null)
                    {
                        using (StreamReader reader = new StreamReader(entryCustomizableData.Open(), Encoding.UTF8))
                        {
                            referenceConfigurationArchive.CustomizableData = reader.ReadToEnd();
                        }
                    }

                    return referenceConfigurationArchive;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        
        
    }
