/*
 * Checks that malformed or non-base64 license keys leave LicenseManager in its default state, with
 * non-base64 text throwing FormatException, and checks Crc32 against a fixed value.
 */
using System;
using System.Text;
using Xunit;

public class LicenseTests
{
    [Theory]
    [InlineData("QUJD")]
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
    public void Crc32GivesTheComplementOfTheStandardCheckValue()
    {
        Crc32 crc = new Crc32();
        // The expected value is the bitwise complement of the standard CRC-32 check value for the
        // ASCII digits 1 through 9.
        Assert.Equal(~0xCBF43926u, crc.ComputeHash(Encoding.ASCII.GetBytes("123456789")));
    }

    private static void AssertDefaults()
    {
        Assert.Equal(0, LicenseManager.IsValidated());
        Assert.Equal(1000, LicenseManager.GetMajor());
        Assert.Equal(100, LicenseManager.GetMinor());
        Assert.Equal(2, LicenseManager.GetBuild());
    }
}
