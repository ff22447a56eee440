/*
 * Holds process-wide licence state in static fields. Validate parses a key, checks a CRC32 of its
 * decoded payload and, on success, splits the payload into major, minor and build numbers and
 * records the key. The getters report those numbers, a fixed vendor and version, and a limit that
 * drops to -2 once the CutterProfile trial has expired.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class LicenseManager
{
  private static ulong build;
  public static string ValidatedKey;
  /// <summary>
  /// These defaults stay until a key validates; GetBuild returns 2 instead of build while no key is
  /// recorded.
  /// </summary>
  private static ulong minor = 100UL;
  private static ulong major = 1000UL;
  private static CutterProfile profile = new CutterProfile();

  static LicenseManager()
  {
    LicenseManager.ValidatedKey = string.Empty;
  }

  /// <summary>
  /// Rejects silently: a key without exactly one '-' or with a checksum mismatch leaves all state
  /// unchanged. The second part must equal the CRC32 of the decoded first part, written as a
  /// decimal number.
  /// </summary>
  public static void Validate(string key)
  {
    string[] parts = key.Split('-');
    if (parts.Length != 2)
      return;
    byte[] data;
    TextDecoder.Decode(parts[0], out data);
    uint hash = new Crc32().ComputeHash(data);
    if (hash.ToString() != parts[1])
      return;
    // Reads the bytes little-endian: byte i lands at bit 8*i upward.
    ulong value = 0;
    for (int index = 0; index < data.Length; ++index)
    {
      ulong part = data[index];
      value += part << index * 8;
    }
    // Mixed-radix split: for value = 2*1247932348 + 3399, minor is 2; the remainder 3399 gives
    // major 3399/672 = 5, and the rest 39 gives build 39/13 = 3.
    LicenseManager.minor = value / 1247932348UL;
    ulong remainder = value % 1247932348UL;
    LicenseManager.major = remainder / 672UL;
    ulong rest = remainder % 672UL;
    LicenseManager.build = rest / 13UL;
    LicenseManager.ValidatedKey = key;
  }

  public static string GetVendorName()
  {
    return "Dranenex Software";
  }

  public static int GetVersion()
  {
    return 30;
  }

  public static int GetLimit()
  {
    // A fixed 10 while the trial runs, -2 after it.
    if (LicenseManager.profile.IsTrialExpired())
      return -2;
    return 10;
  }

  public static int IsValidated()
  {
    // Any non-empty recorded key counts as validated.
    if (LicenseManager.ValidatedKey != string.Empty)
      return 1;
    return 0;
  }

  public static int GetMajor()
  {
    return (int) LicenseManager.major;
  }

  public static int GetMinor()
  {
    return (int) LicenseManager.minor;
  }

  public static int GetBuild()
  {
    if (LicenseManager.IsValidated() == 1)
      return (int) LicenseManager.build;
    return 2;
  }
}
