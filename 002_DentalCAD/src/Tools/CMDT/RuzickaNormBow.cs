/*
 * Holds a ten-point tooth-position template and fits it to a bow given by three points. The
 * constructor reads the untransformed template through GetF1 and derives X and Y scale factors. It
 * adds a translation putting the incisor midpoint on bw3 and a rotation about the vertical axis
 * through bw3, then rewrites every template point, so later GetF1 calls return fitted positions.
 */
using System.Numerics;
using Dental.VisLibPP;
namespace Dental.CAD.Tools.CMDT;

internal class RuzickaNormBow
{
    
    /// <summary>
    /// Right-side points run from index 0 (tooth 18) forward to index 9; indices 6 to 9 hold two
    /// variants each for 12 and 11.
    /// </summary>
    private Vector3[] _ruzicka = [
        new(34.91f, 25.67f, 32.51f),	// 18!
        new(41.44f, 24.18f, 35.55f),
        new(50.68f, 21.29f, 39.01f),
        new(57.04f, 18.68f, 40.24f),	// 15!
        new(63.24f, 16.44f, 41.13f),	// 14!
        new(68.52f, 16.13f, 45.29f),
        new(69.79f, 10.53f, 41.42f),	// 12!
        new(71.87f, 7.34f, 41.8f),
        new(72.65f, 5.4f, 42.02f),
        new(73.65f, 0.5f, 42.14f), // 11!
    ];

    public RuzickaNormBow(Vector3 bw1, Vector3 bw2, Vector3 bw3)
    {
        // Transformation into Bow
        var target = bw3; // zentraler Bowpunkt


        // Scaling
        var fr43 = GetF1(16)!.Value;
        var fr33 = GetF1(26)!.Value;

        // With the table as listed, c is (73.65, 0, 42.14), so lg is 2 × 22.97 = 45.94 and ryg is
        // 2 × 21.29 = 42.58.
        var c = 0.5f * (GetF1(11)!.Value + GetF1(21)!.Value);

        // Template width along X, measured from the incisor point c; fr43 and fr33 come from
        // teeth 16 and 26.
        var lg = (float)Math.Abs(Math.Abs(fr43.X - c.X) + Math.Abs(fr33.X - c.X));
        // Bow counterpart: the X offsets of bw1 and bw2 from the central point bw3.
        var lb = (float)Math.Abs(Math.Abs(bw1.X - bw3.X) + Math.Abs(bw2.X - bw3.X));
        var xscale = lb / lg;
     
        // fr43 and fr33 lie on opposite sides, so ryg is the template width along Y.
        var ryg = (float)Math.Abs(fr43.Y - fr33.Y);
        var yb = (float)Math.Abs(bw1.Y - bw2.Y);
        var yscale = yb / ryg;

        var scale = Matrix4x4.CreateScale(xscale, yscale, 1);
        c = Vector3.Transform(c, scale);

        // Translation
        var tr = Matrix4x4.CreateTranslation(bw3 - c);
        var st = Matrix4x4.Multiply(scale, tr);
        fr43 = Vector3.Transform(fr43, st);
        fr33 = Vector3.Transform(fr33, st);

        // Rotation
        var ruz_c = 0.5f * (fr43 + fr33);
        // Drops the Y part so the rotation about Y uses only the XZ direction; Acos below expects
        // unit vectors, so this one is normalized.
        ruz_c = Vector3.Normalize(ruz_c * new Vector3(1, 0, 1));

        var Bowc = -1f * Vector3.UnitX;

        var Y = Vector3.UnitY;
        // Angle between the midpoint's XZ direction and -X, negated when the Y component of
        // PatchedCross with -X is positive, giving a signed turn about Y.
        var radAngRot = (float)Math.Acos(Vector3.Dot(ruz_c, Bowc));
        if (Vector3.Dot(ruz_c.PatchedCross(Bowc), Y) > 0) radAngRot *= -1f;
        var rot = Matrix4x4.CreateFromAxisAngle(Y, radAngRot);
        // target equals bw3, so this rotates about the vertical line through bw3; appended after
        // st, it applies scale, then translation, then rotation.
        var t2 = Matrix4x4.Multiply(Matrix4x4.Multiply(Matrix4x4.CreateTranslation(-1 * bw3), rot), Matrix4x4.CreateTranslation(target));
        st = st * t2;

        // The field initializer builds a fresh array per instance, so this overwrite affects only
        // this object.
        for (var i = 0; i < 10; i++)
        {
            _ruzicka[i] = Vector3.Transform(_ruzicka[i], st);
        }
    }

    public Vector3? GetF1(int toothId)
    {
        Vector3? f1F32 = null;
        // Negates Y, turning a right-side template point into its 2x-tooth counterpart.
        var mirrorX = new Vector3(1, -1f, 1);
        // A negative id picks the alternate entry for 12 and 11 and their mirrors 22 and 21.
        var left = toothId < 0;
        switch (Math.Abs(toothId))
        {
            case 18: f1F32 = _ruzicka[0]; break;								// 18
            case 17: f1F32 = _ruzicka[1]; break;								// 17
            case 16: f1F32 = _ruzicka[2]; break;								// 16
            case 15: f1F32 = _ruzicka[3]; break;								// 15
            case 14: f1F32 = _ruzicka[4]; break;								// 14
            case 13: f1F32 = _ruzicka[5]; break;								// 13
            case 12: f1F32 = (left ? _ruzicka[6]  : _ruzicka[7]); break;		// 12
            case 11: f1F32 = (left ? _ruzicka[8]  : _ruzicka[9]); break;       // 11 
            case 21: f1F32 = (left ? _ruzicka[8]  : _ruzicka[9]) * mirrorX; break;      // 21 
            case 22: f1F32 = (left ? _ruzicka[6]  : _ruzicka[7]) * mirrorX; break;      // 22 
            case 23: f1F32 = (_ruzicka[5]) * mirrorX; break;               // 23 
            case 24: f1F32 = (_ruzicka[4]) * mirrorX; break;               // 24 
            case 25: f1F32 = (_ruzicka[3]) * mirrorX; break;               // 25 
            case 26: f1F32 = (_ruzicka[2]) * mirrorX; break;               // 26 
            // 37 and 38 share the entries of 27 and 28; any unlisted id returns null.
            case 27:
            case 37: f1F32 = (_ruzicka[1]) * mirrorX; break;               // unbekannte Darstellung 
            case 28:
            case 38: f1F32 = (_ruzicka[0]) * mirrorX; break; // unbekannte Darstellung 
        }

        return f1F32;
    }
}
