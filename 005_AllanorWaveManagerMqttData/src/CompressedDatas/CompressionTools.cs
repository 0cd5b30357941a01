/*
 * Turns a CompressedData payload back into a UTF-8 string. TryDecompress pads the Base64 text,
 * decodes it into a memory stream, and hands that stream to TryDecompressData, which picks BZip2
 * or GZip by the algorithm tag and writes into a second memory stream. The second stream is then
 * rewound and read as text. Every failure is written to the console and reported as false instead
 * of thrown, so callers only need to check the return value.
 */
using Allanor.WaveManager.MqttData.Enums;
using ICSharpCode.SharpZipLib.BZip2;
using System.IO.Compression;

namespace Allanor.WaveManager.MqttData.CompressedDatas
{
    public static class CompressionTools
    {
        // -----------------------------------------------------------------------
        private static string NormalizeBase64(string base64)
        {
            // Base64 text must have a length that is a multiple of 4. For example, a length of 6
            // leaves a remainder of 2 and is padded with "==" to 8. A length of 5 gets "===",
            // which Convert.FromBase64String rejects, and that ends in the FormatException
            // handler.
            var remainder = base64.Length % 4;
            return remainder == 0 ? base64 : base64.PadRight(base64.Length + (4 - remainder), '=');
        }

        // -----------------------------------------------------------------------
        private static bool TryDecompressData(ECompressionAlgorithm algorithm,
                                              Stream input, Stream output)
        {
            try
            {
                switch (algorithm)
                {
                    case ECompressionAlgorithm.Bzip2:
                        // Passing false leaves both streams open, so the caller's using blocks
                        // still own them and can read the output afterwards.
                        BZip2.Decompress(input, output, false);
                        break;
                    case ECompressionAlgorithm.Gzip:
                        // leaveOpen keeps the input stream alive after the GZipStream is disposed,
                        // for the same ownership reason as the BZip2 call.
                        using (var gzip = new GZipStream(input, CompressionMode.Decompress, leaveOpen: true))
                        {
                            gzip.CopyTo(output);
                        }
                        break;
                    // ECompressionAlgorithm.None also falls here, so uncompressed data returns
                    // false.
                    default:
                        Console.WriteLine($"Error: Unsupported compression algorithm '{algorithm}'.");
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Decompression failed - " + e.Message);
                return false;
            }
        }

        // -----------------------------------------------------------------------
        public static bool TryDecompress(CompressedData compressedData, out string result)
        {
            // Setting result first means every false path leaves an empty string behind.
            result = string.Empty;
            // A null CompressedData, or Data that is null, empty or whitespace only, fails before
            // any decoding happens.
            if (string.IsNullOrEmpty(compressedData?.Data) || string.IsNullOrWhiteSpace(compressedData?.Data))
            {
                return false;
            }

            try
            {
                // Both streams are in memory, so the whole decoded and decompressed payload is
                // held in memory at once.
                using (MemoryStream compressedStream = new MemoryStream(Convert.FromBase64String(NormalizeBase64(compressedData.Data))))
                using (MemoryStream decompressedStream = new MemoryStream())
                {
                    if (TryDecompressData(compressedData.CompressionAlgorithm, compressedStream, decompressedStream) == false) 
                    {
                        return false;
                    }
                    // Decompression leaves the position at the end of the stream. Without
                    // rewinding, ReadToEnd would return an empty string.
                    decompressedStream.Seek(0, SeekOrigin.Begin);
                    using(var reader = new StreamReader(decompressedStream, System.Text.Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();
                        return true;
                    }
                }
            }
            catch (FormatException)
            {
                // This handler must come before the general Exception handler. It catches the
                // invalid Base64 case thrown by Convert.FromBase64String.
                Console.WriteLine("Error: Invalid Base64 encoding.");
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error decompressing data: {e.Message}");
                return false;
            }
        }
    }
}
