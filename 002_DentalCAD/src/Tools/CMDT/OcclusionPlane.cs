/*
 * Turns three 3D points into triangle measurements: side lengths, distances of F3 from fixed
 * reference points, interior angles, and signed angles of edges, the plane normal and lines to F3.
 * The private constructor stores the points and runs Calc once, so every value is fixed
 * afterwards.
 */
using System.Numerics;
namespace Dental.CAD.Tools.CMDT;

public class OcclusionPlane
{
	public bool IsValid;

	private OcclusionPlane(Vector3 f1, Vector3 f2, Vector3 f3)
	{
		F1 = f1;
		F2 = f2;
		F3 = f3;
		IsValid = Calc();
	}

	public Vector3 F1 { get; private set; }

	public Vector3 F2 { get; private set; }

	public Vector3 F3 { get; private set; }

	/// <summary>
	/// s1 to s3 are the sides F1F2, F2F3 and F3F1; s4 and s5 are F3's distances from (0, -55, 0)
	/// and (0, 55, 0); s6 is its distance from the Y axis.
	/// </summary>
	public float s1 { get; private set; }

	public float s2 { get; private set; }

	public float s3 { get; private set; }

	public float s4 { get; private set; }

	public float s5 { get; private set; }

	public float s6 { get; private set; }

	public float a1 { get; private set; }

	public float a2 { get; private set; }

	public float a3 { get; private set; }

	public float h { get; private set; }

	public float v { get; private set; }

	public float o { get; private set; }

	public float wmx { get; private set; }

	public float wokk { get; private set; }

	public float wd1 { get; private set; }

	public float wnyai { get; private set; }

	public float a36x { get; private set; }

	public float a46x { get; private set; }

	private bool Calc()
	{
		// All outputs start as NaN; px is scratch, later reused for a midpoint and then a normal
		// component.
		float px = (a46x = (a36x = (wnyai = (wd1 = (wokk = (wmx = (o = (v = (h = (a3 = (a2 = (a1 = (s6 = (s5 = (s4 = (s3 = (s2 = (s1 = float.NaN))))))))))))))))));
		float dx12 = F2.X - F1.X;
		float dy12 = F2.Y - F1.Y;
		float dz12 = F2.Z - F1.Z;
		float dx23 = F3.X - F2.X;
		float dy23 = F3.Y - F2.Y;
		float dz23 = F3.Z - F2.Z;
		float dx31 = F1.X - F3.X;
		float dy31 = F1.Y - F3.Y;
		float dz31 = F1.Z - F3.Z;
		s1 = (float)Math.Sqrt(dx12 * dx12 + dy12 * dy12 + dz12 * dz12);
		s2 = (float)Math.Sqrt(dx23 * dx23 + dy23 * dy23 + dz23 * dz23);
		s3 = (float)Math.Sqrt(dx31 * dx31 + dy31 * dy31 + dz31 * dz31);
		s4 = (float)Math.Sqrt(F3.X * F3.X + (F3.Y + 55f) * (F3.Y + 55f) + F3.Z * F3.Z);
		s5 = (float)Math.Sqrt(F3.X * F3.X + (55f - F3.Y) * (55f - F3.Y) + F3.Z * F3.Z);
		s6 = (float)Math.Sqrt(F3.X * F3.X + F3.Z * F3.Z);
		// wd1 stays in radians: it is the edge's angle from the Y axis, negated when F1 lies
		// farther from that axis than F2.
		wd1 = (float)Math.Acos(dy12 / s1);
		if (F1.X * F1.X + F1.Z * F1.Z > F2.X * F2.X + F2.Z * F2.Z)
		{
			wd1 *= -1f;
		}
		h = F3.Z - (F1.Z + F2.Z) / 2f;
		// 180 minus the angle between two head-to-tail edge vectors is the interior angle at F1
		// (then F2, F3), so an equilateral triangle gives 60 for each.
		a1 = 180f - 57.295776f * (float)Math.Acos((dx12 * dx31 + dy12 * dy31 + dz12 * dz31) / (s1 * s3));
		a2 = 180f - 57.295776f * (float)Math.Acos((dx12 * dx23 + dy12 * dy23 + dz12 * dz23) / (s1 * s2));
		a3 = 180f - 57.295776f * (float)Math.Acos((dx23 * dx31 + dy23 * dy31 + dz23 * dz31) / (s2 * s3));
		v = 57.295776f * (float)Math.Acos(dy12 / (float)Math.Sqrt(dy12 * dy12 + dz12 * dz12));
		if (F1.X * F1.X + F1.Z * F1.Z > F2.X * F2.X + F2.Z * F2.Z)
		{
			v *= -1f;
		}
		o = 57.295776f * (float)Math.Acos(dy12 / (float)Math.Sqrt(dx12 * dx12 + dy12 * dy12));
		if (F1.X * F1.X + F1.Z * F1.Z > F2.X * F2.X + F2.Z * F2.Z)
		{
			o *= -1f;
		}
		px = (F1.X + F2.X) / 2f;
		float py = (F1.Y + F2.Y) / 2f;
		float pz = (F1.Z + F2.Z) / 2f;
		// Direction from the F1F2 midpoint to F3 in the XZ plane, measured from the X axis in
		// degrees.
		wmx = 57.295776f * (float)Math.Acos((F3.X - px) / (float)Math.Sqrt((F3.X - px) * (F3.X - px) + (F3.Z - pz) * (F3.Z - pz)));
		if (pz * pz > F3.Z * F3.Z)
		{
			wmx *= -1f;
		}
		px = dy12 * dz23 - dz12 * dy23;
		py = dz12 * dx23 - dx12 * dz23;
		pz = dx12 * dy23 - dy12 * dx23;
		// Tilt of the normal from the Z axis, folded into 0 to 90 so the winding order of the
		// points does not change it.
		wokk = 57.295776f * (float)Math.Acos(pz / (float)Math.Sqrt(px * px + py * py + pz * pz));
		if (wokk > 90f)
		{
			wokk = 180f - wokk;
		}
		// These are XZ-plane directions from the X axis, of F3 seen from the origin, from F1 and
		// from F2.
		wnyai = 57.295776f * (float)Math.Acos(F3.X / (float)Math.Sqrt(F3.X * F3.X + F3.Z * F3.Z));
		a36x = 57.295776f * (float)Math.Acos((F3.X - F1.X) / (float)Math.Sqrt((F3.X - F1.X) * (F3.X - F1.X) + (F3.Z - F1.Z) * (F3.Z - F1.Z)));
		if (F1.Z * F1.Z > F3.Z * F3.Z)
		{
			a36x *= -1f;
		}
		a46x = 57.295776f * (float)Math.Acos((F3.X - F2.X) / (float)Math.Sqrt((F3.X - F2.X) * (F3.X - F2.X) + (F3.Z - F2.Z) * (F3.Z - F2.Z)));
		if (F2.Z * F2.Z > F3.Z * F3.Z)
		{
			a46x *= -1f;
		}
		return true;
	}
}
