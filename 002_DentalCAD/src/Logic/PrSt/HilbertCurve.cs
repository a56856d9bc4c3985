using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// Builds a Hilbert curve as a string of cups (A-D), rewrites it level-1 times, and then expands
/// each cup into three unit moves.
/// </summary>
public static class HilbertCurve
{
    private const char Up = 'u';
    private const char Down = 'd';
    private const char Left = 'l';
    private const char Right = 'r';
    
    private const char CupDown = 'A';
    private const char CupRight = 'B';
    private const char CupUp = 'C';
    private const char CupLeft = 'D';

    /// <summary>
    /// Iterates depth of the curve count times beginning from the unit cup and generates list of points.
    /// </summary>
    /// <param name="level">Number of iterations on the line</param>
    /// <param name="size">Curve size</param>
    /// <param name="start">Where is the curve starting</param>
    /// <returns>List of points in the curve (index 0 is the starting point)</returns>
    public static List<Vector2> Compute(int level, float size, Vector2 start)
    {
        /* Length of a unit shape is computed as original square size divided with number of unit cups
         * in the first row (2^N where N is iteration level)*/
        var edgeLength = size / (1 << level);
        // Level 1 gives "urd": 4 points in a square with sides of size/2. Each extra level
        // multiplies the move count by 4 and halves the edge.
        var curve = ComputeCurve(level, CupDown);
        return SequenceToPoints(curve, edgeLength, start);
    }

    private static string ComputeCurve(int level, char unitShape)
    {
        var curve = unitShape.ToString();
        // Pre-decrement, so level 1 or below does no rewriting.
        while (--level > 0)
            curve = RewriteSequence(curve);

        return FinalizeSequence(curve);
    }

    private static string RewriteSequence(string code)
    {
        var sequence = "";
        foreach (var symbol in code)
        {
            // Each cup becomes four smaller cups joined by single moves, as in the Split strings.
            // Move letters are copied unchanged.
            sequence += symbol switch
            {
                CupDown => SplitCupDown,
                CupRight => SplitCupRight,
                CupUp => SplitCupUp,
                CupLeft => SplitCupLeft,
                _ => symbol
            };
        }

        return sequence;
    }

    private static string FinalizeSequence(string code)
    {
        var sequence = "";
        foreach (var symbol in code)
        {
            sequence += symbol switch
            {
                CupDown => "urd",
                CupRight => "ldr",
                CupUp => "dlu",
                CupLeft => "rul",
                _ => symbol
            };
        }

        return sequence;
    }

    private static List<Vector2> SequenceToPoints(string code, float edgeLength, Vector2 start)
    {
        var pos = start;
        // Includes the start point, so the list has one more point than the number of moves.
        var points = new List<Vector2>
        {
            pos
        };
        foreach (var symbol in code)
        {
            switch (symbol)
            {
                case Left:
                    pos.X -= edgeLength;
                    break;
                case Right:
                    pos.X += edgeLength;
                    break;
                case Up:
                    // Up is +Y, so a curve starting at start with CupDown grows toward +Y and +X.
                    pos.Y += edgeLength;
                    break;
                case Down:
                    pos.Y -= edgeLength;
                    break;
            }
            points.Add(pos);
        }

        return points;
    }

    private static readonly string SplitCupDown = "DuArAdB";
    private static readonly string SplitCupRight = "ClBdBrA";
    private static readonly string SplitCupUp = "BdClCuD";
    private static readonly string SplitCupLeft = "ArDuDlC";
}
