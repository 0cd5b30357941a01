using System.Text;
using Allanor.WaveManager.Shared.Tools;
using Xunit;

namespace Allanor.WaveManager.Tests.Shared;

public class FirmwareHeaderTests
{
    // After the 7-letter magic and the 2-digit header version: 2 decimal minor, 2 hex hardware id, 2 hex mask,
    // 14 bytes firmware id, then "rootfs <version>" after "EOF".
    private const string AfterVersion = "01" + "20" + "F0" + "E2148.AC.1\0\0\0\0" + "EOF\nrootfs 3.4.5\n";

    private static FirmwareImageHeader Extract(string image) =>
        FirmwareTools.ExtractFirmwareImageHeader(Encoding.ASCII.GetBytes(image));

    [Fact]
    public void FirmwareHeaderIsAcceptedAndAFileWithoutItRefused()
    {
        var header = Extract("ALLANOR02" + AfterVersion);

        Assert.Equal((0x20, 0xF0, "E2148.AC.1", "3.4.5"), (header.HardId, header.HardIdMask, header.FirmwareId, header.FirmwareVersion));
        Assert.Null(Extract("ALLANOX02" + AfterVersion));
        Assert.Null(Extract("ALLANOR03" + AfterVersion));
        Assert.Null(Extract("not a firmware image"));
    }
}
