/*
 * Deserializes a product status message into GenericProductStatus and wraps it in
 * DetailledProductStatus, which sorts the Data entries into one list per status type. The
 * compressed test gzips the same JSON and base64-encodes it without padding. It then checks that
 * CompressionTools.TryDecompress gives back JSON that decodes the same way.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Allanor.WaveManager.MqttData.CompressedDatas;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Xunit;

namespace Allanor.WaveManager.Tests.Shared;

public class StatusDecodingTests
{
    /// <summary>
    /// The Data array holds a good system status and a roaming status with one well-formed and one
    /// malformed access point entry. It also holds an entry whose timestamp is text and an entry of
    /// unknown type. The assertions require the bad entries to end up in no list: one access point
    /// is parsed and the wireless list stays empty.
    /// </summary>
    private const string Message = """
        {"ProductId":"00AABBCCDDEE","MessageOrder":7,"Data":[
          {"Type":8,"DateTime_Utc":1797242400000,"SystemUpTime_S":3600},
          {"Type":3,"DateTime_Utc":1797242400000,"WirelessInterfaceName":"wlan0",
           "TopAccessPoints":["aa:bb|Best|36|-60|70|-95|35|1200","bad|entry"]},
          {"Type":2,"DateTime_Utc":"not a timestamp"},
          {"Type":99}]}
        """;

    private static DetailledProductStatus Decode(string json) =>
        new(JsonSerializer.Deserialize<GenericProductStatus>(json));

    [Fact]
    public void PlainStatusMessageIsSplitIntoTypedLists()
    {
        var status = Decode(Message);

        Assert.Equal(("00AABBCCDDEE", 7), (status.ProductId, status.MessageOrder));
        Assert.Equal(3600, Assert.Single(status.SystemStatuses).SystemUpTime_S);
        var roaming = Assert.Single(status.RoamingStatuses);
        var accessPoint = Assert.Single(roaming.TopParsedAccessPoints);
        Assert.Equal((ERoamingType.Best, 36, 1200), (accessPoint.Type, accessPoint.Channel, accessPoint.Throughput_KBps));
        Assert.Empty(status.WirelessStatuses);
    }

    [Fact]
    public void CompressedStatusMessageDecodesLikeThePlainOne()
    {
        using var buffer = new MemoryStream();
        // The GZipStream must be disposed before the buffer is read so that its final block is
        // written; leaveOpen keeps the MemoryStream usable afterwards.
        using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal, leaveOpen: true))
            gzip.Write(Encoding.UTF8.GetBytes(Message));
        // Trailing '=' padding is trimmed, so the decompression must accept base64 without
        // padding.
        var base64 = Convert.ToBase64String(buffer.ToArray()).TrimEnd('=');

        Assert.True(CompressionTools.TryDecompress(new CompressedData { CompressionAlgorithm = ECompressionAlgorithm.Gzip, Data = base64 }, out var json));
        Assert.Single(Decode(json).RoamingStatuses);
        // The same valid payload is refused when the algorithm is None, and a Gzip payload that is
        // not base64 is refused as well; both return false instead of throwing.
        Assert.False(CompressionTools.TryDecompress(new CompressedData { CompressionAlgorithm = ECompressionAlgorithm.None, Data = base64 }, out _));
        Assert.False(CompressionTools.TryDecompress(new CompressedData { CompressionAlgorithm = ECompressionAlgorithm.Gzip, Data = "%%%" }, out _));
    }
}
