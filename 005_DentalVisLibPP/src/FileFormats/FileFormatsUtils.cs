/*
 * Parsing helpers that return a given default, zero unless passed, instead of null when parsing
 * fails.
 */
using System.Numerics;
using Dental.Utils;

namespace Dental.VisLibPP.FileFormats;

public static class FileFormatsUtils
{
  public static float ParseFailSafeF(this string s, float def = 0)
  {
    return s.AsFileFloat() ?? def;
  }

  public static int ParseFailSafeI(this string s, int def = 0)
  {
    return s.AsInt() ?? def;
  }
}
