using System.IO;
using Xunit;
using CoreMd5 = BraroNia.Services.Core.MD5;

// The entrance compares a downloaded file's hash with the one the server sends (SceneManagerEntrance.GetFileMd5).
public class Md5Tests
{
    [Fact]
    public void FileHashIsLowercaseHexOfTheContentAndRepeatsPerHashTime()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CoreMd5.GetHashFromFile(path));
        Assert.Equal(CoreMd5.GetHashFromString("abc"), CoreMd5.GetHashFromFile(path));
        Assert.NotEqual(CoreMd5.GetHashFromString("abc", 2), CoreMd5.GetHashFromString("abc"));
        File.Delete(path);
    }
}
