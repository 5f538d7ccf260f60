using System.IO;
using Xunit;

public class FirmwareFileTests
{
    static string Write(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    [Theory]
    // Linear address 0x0800, two data records with a gap of one byte, end of file; then the
    // same records with the higher one first.
    [InlineData(":020000040800F2\r\n:0300000001020300\r\n:02000400AABB00\r\n:00000001FF\r\n")]
    [InlineData(":020000040800F2\r\n:02000400AABB00\r\n:0300000001020300\r\n:00000001FF\r\n")]
    public void IntelHexGivesStartAddressAndBytes(string text)
    {
        string path = Write(text);
        try
        {
            Assert.True(new intel_mot_fileChange().intel_format_file_change(path, out uint start, out byte[] data));
            Assert.Equal(0x08000000u, start);
            Assert.Equal(new byte[] { 1, 2, 3, 0xFF, 0xAA, 0xBB }, data);
        }
        finally { File.Delete(path); }
    }

    [Theory]
    // S3 records at 0x08000010 and 0x08000014, then the termination record; then the higher
    // record first.
    [InlineData("S00600004844521B\nS3080800001011223300\nS30708000014445500\nS70508000000F2\n")]
    [InlineData("S00600004844521B\nS30708000014445500\nS3080800001011223300\nS70508000000F2\n")]
    public void MotorolaFileGivesStartAddressAndBytes(string text)
    {
        string path = Write(text);
        try
        {
            Assert.True(new intel_mot_fileChange().mot_format_file_change(path, out uint start, out byte[] data));
            Assert.Equal(0x08000010u, start);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0xFF, 0x44, 0x55 }, data);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void IntelHexWithoutDataRecordIsRefused()
    {
        string path = Write(":020000040800F2\n:00000001FF\n");
        try
        {
            Assert.False(new intel_mot_fileChange().intel_format_file_change(path, out _, out byte[] data));
            Assert.Null(data);
        }
        finally { File.Delete(path); }
    }
}
