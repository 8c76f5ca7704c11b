using System;

namespace CfdWin
{
/// <summary>Checks on the texts that a device reports</summary>
public static class CB
{
  /// <summary>A text is valid when it holds more than blanks</summary>
  public static bool Valid(string szText)
  {
    return !String.IsNullOrWhiteSpace(szText);
  }
}
}
