/*
 * Supplies fixed trial settings to the LicenseValidator base: a 30-day trial, a tick divisor, a
 * product name and a vendor name computed on each call.
 */
using System.Runtime.InteropServices;

[ComVisible(false)]
public sealed class CutterProfile : LicenseValidator
{
  public CutterProfile()
    : base(true)
  {
  }

  protected override string VendorName()
  {
    string name = string.Empty;
    string encoded = "JOJJM*%EA9";
    for (int index = 0; index < encoded.Length; ++index)
    {
      int code = encoded[index];
      // Each character is raised by 3 plus its position, so position 0 gains 3 and position 4
      // gains 7.
      int shifted = code + (3 + index);
      name += System.Convert.ToChar(shifted);
    }
    return name;
  }

  protected override int TickDivisor()
  {
    return 349;
  }

  protected override string ProductName()
  {
    return "RalviLor";
  }

  protected override int TrialDays()
  {
    return 30;
  }
}
