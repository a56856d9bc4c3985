using System.Numerics;
using Dental.Utils;

namespace Dental.VisLibPP.FileFormats;

public static class FileFormatsUtils
{
  /// <summary>
  /// Returns def when the text is not a valid float.
  /// </summary>
  public static float ParseFailSafeF(string s, float def)
  {
    return s.AsFileFloat() ?? def;
  }

  public static int ParseFailSafeI(string s, int def)
  {
    return s.AsInt() ?? def;
  }
}
