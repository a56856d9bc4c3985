/*
 * Reads and writes a 4×4 transform as a text file of four lines with four numbers each. The file
 * lists the System.Numerics matrix transposed: line y holds M1y to M4y, so the translation (M41,
 * M42, M43) ends the first three lines. For a translation of (5, 6, 7) the file reads "1 0 0 5",
 * "0 1 0 6", "0 0 1 7", "0 0 0 1". ReadAsync and WriteAsync use the same mapping, so a matrix
 * survives a round trip.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.FileFormats;

public static class TFM
{
    /// <summary>
    /// A null folder gives null. A null file from the lookup is handled by the overload below and
    /// also gives null.
    /// </summary>
    public static async Task<Matrix4x4?> ReadAsync(LTSFolder folder, string filename)
    {
        if (folder == null)
        {
            return null;
        }
        
        return await ReadAsync(await folder.TryGetFileAsync(filename));
    }

    public static async Task<Matrix4x4?> ReadAsync(LTSFile? file)
    {
        if (file == null)
        {
            return null;
        }
        
        // Starts from identity, although every one of the 16 entries is overwritten below.
        var ret = Matrix4x4.Identity;
        // Empty lines are dropped, so blank lines and CRLF endings do not shift the rows; lines
        // after the fourth are ignored.
        var l = (await DataStorage.ReadTextFileAsync(file)).Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (var y = 0; y < 4; y++)
        {
            var lineCode = l[y];
            // Each line needs at least four numbers, because rows and columns are indexed
            // directly; extra numbers are ignored.
            var numbers = lineCode.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (var x = 0; x < 4; x++)
            {
                // A token that fails to parse becomes 0 through GetValueOrDefault instead of
                // failing the read.
                var number = Conversions.AsFileFloat(numbers[x]).GetValueOrDefault();
                // Number x on line y goes to M(x+1)(y+1), which is the transpose of reading the
                // file as rows.
                switch (x)
                {
                    case 0:
                        switch (y)
                        {
                            case 0:
                                ret.M11 = number;
                                break;
                            case 1:
                                ret.M12 = number;
                                break;
                            case 2:
                                ret.M13 = number;
                                break;
                            case 3:
                                ret.M14 = number;
                                break;
                        }

                        break;
                    case 1:
                        switch (y)
                        {
                            case 0:
                                ret.M21 = number;
                                break;
                            case 1:
                                ret.M22 = number;
                                break;
                            case 2:
                                ret.M23 = number;
                                break;
                            case 3:
                                ret.M24 = number;
                                break;
                        }

                        break;
                    case 2:
                        switch (y)
                        {
                            case 0:
                                ret.M31 = number;
                                break;
                            case 1:
                                ret.M32 = number;
                                break;
                            case 2:
                                ret.M33 = number;
                                break;
                            case 3:
                                ret.M34 = number;
                                break;
                        }

                        break;
                    case 3:
                        switch (y)
                        {
                            case 0:
                                ret.M41 = number;
                                break;
                            case 1:
                                ret.M42 = number;
                                break;
                            case 2:
                                ret.M43 = number;
                                break;
                            case 3:
                                ret.M44 = number;
                                break;
                        }

                        break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Replaces any existing file of that name.
    /// </summary>
    public static async Task WriteAsync(LTSFolder folder, string filename, Matrix4x4 m)
    {
        await TFM.WriteAsync(
            await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting), m);
    }
    
    public static async Task WriteAsync(LTSFile file, Matrix4x4 m)
    {
        // Each line ends in CRLF, and the column order here mirrors the switch in ReadAsync.
        var content = $"{Conversions.ToFileString(m.M11)} {Conversions.ToFileString(m.M21)} {Conversions.ToFileString(m.M31)} {Conversions.ToFileString(m.M41)}\r\n" +
                      $"{Conversions.ToFileString(m.M12)} {Conversions.ToFileString(m.M22)} {Conversions.ToFileString(m.M32)} {Conversions.ToFileString(m.M42)}\r\n" +
                      $"{Conversions.ToFileString(m.M13)} {Conversions.ToFileString(m.M23)} {Conversions.ToFileString(m.M33)} {Conversions.ToFileString(m.M43)}\r\n" +
                      $"{Conversions.ToFileString(m.M14)} {Conversions.ToFileString(m.M24)} {Conversions.ToFileString(m.M34)} {Conversions.ToFileString(m.M44)}\r\n";
        await DataStorage.WriteFileAsync(file, content);
    }
}
