using System;
using Xunit;

public class LicenseTests
{
    [Theory]
    [InlineData("QUJD")]
    [InlineData("QUJD-1-2")]
    [InlineData("QUJD-12345")]
    public void MalformedOrMismatchedKeysAreRefused(string key)
    {
        LicenseManager.Validate(key);
        AssertDefaults();
    }

    [Fact]
    public void TextThatIsNotBase64IsRefused()
    {
        Assert.Throws<FormatException>(() => LicenseManager.Validate("not*base64-0"));
        AssertDefaults();
    }

    [Fact]
    public void VendorAndVersionAreFixed()
    {
        Assert.Equal("Dranenex Software", LicenseManager.GetVendorName());
        Assert.Equal(30, LicenseManager.GetVersion());
    }

    private static void AssertDefaults()
    {
        Assert.Equal(0, LicenseManager.IsValidated());
        Assert.Equal(1000, LicenseManager.GetMajor());
        Assert.Equal(100, LicenseManager.GetMinor());
        Assert.Equal(2, LicenseManager.GetBuild());
    }
}
