using System;
using System.Runtime.InteropServices;

/// <summary>
/// Turns the text part of a licence key into its bytes. The text is Base64, whose alphabet has no
/// '-', so the key can be split at its dash.
/// </summary>
[ComVisible(false)]
public static class TextDecoder
{
  /// <summary>
  /// Text that is not Base64 throws FormatException, as Convert.FromBase64String does.
  /// </summary>
  public static void Decode(string text, out byte[] data)
  {
    data = Convert.FromBase64String(text);
  }
}
