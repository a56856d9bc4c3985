/*
 * Computes the rotation for a trackball drag around a pivot. The start and end screen points,
 * taken relative to the pivot, are lifted onto a virtual sphere of radius ssRadius that becomes a
 * hyperbola further out. The rotation axis comes from those points carried into world space, and
 * the angle is the angle between the two lifted points.
 */
using System.Numerics;

using Dental.Utils;

namespace Dental.VisLibPP.Interaction;

internal class InteractionFunctions
{
	public static Matrix4x4 TrackballRotation(Vector2 ssStart, Vector2 ssPivot, Vector2 ssEnd, Matrix4x4 ssToWorld, float ssRadius, float aspectRatio)
	{
		// Drags shorter than 0.001 screen units give no rotation.
		if ((ssStart - ssEnd).LengthSquared() < 1e-6)
			return Matrix4x4.Identity;

		float aspectSquared = aspectRatio * aspectRatio;
		float squaredRadius = ssRadius * ssRadius;
		Vector2 pivot2d = new(ssPivot.X, ssPivot.Y);
		Vector2 s2 = ssStart - pivot2d;
		Vector2 e2 = ssEnd - pivot2d;
		Vector3 s = new(s2.X, s2.Y, 0), e = new(e2.X, e2.Y, 0);

		// Y is stretched by the aspect ratio; a point is inside when 2r² ≤ R², and both heights
		// equal R/√2 at that boundary, so the surface has no step.
		float rSquared = s.X * s.X + aspectSquared * s.Y * s.Y, rSquaredx2 = 2 * rSquared;
		bool isInside = rSquaredx2 <= squaredRadius;
		s.Z = isInside ? (float)Math.Sqrt(squaredRadius - rSquared) : 0.5f * squaredRadius / (float)Math.Sqrt(rSquared);

		rSquared = e.X * e.X + aspectSquared * e.Y * e.Y;
		rSquaredx2 = 2 * rSquared;
		isInside = rSquaredx2 <= squaredRadius;
		e.Z = isInside ? (float)Math.Sqrt(squaredRadius - rSquared) : 0.5f * squaredRadius / (float)Math.Sqrt(rSquared);

		Vector3 forward = ssToWorld.GetForward().PatchedNormalize();

		Vector3 start = new(ssStart.X, ssStart.Y, 0), end = new(ssEnd.X, ssEnd.Y, 0), pivot = new(ssPivot.X, ssPivot.Y, 0);
		Vector3 start3d_t = Vector3.Transform(start, ssToWorld), pivot3d_t = Vector3.Transform(pivot, ssToWorld),
			end3d_t = Vector3.Transform(end, ssToWorld);

		var start3d = start3d_t - pivot3d_t;
		var end3d = end3d_t - pivot3d_t;
		// World length per screen length, so the lifted heights match the world offsets they are
		// added to.
		float scale = (start3d - end3d).Length() / Math.Max(float.Epsilon, (ssStart - ssEnd).Length());

		Vector3 mouseDelta = start3d + (forward * s.Z * scale);
		Vector3 prevMouseDelta = end3d + (forward * e.Z * scale);
		Vector3 cross = (mouseDelta.PatchedCross(prevMouseDelta)).NormalizeVector();
		float angle = (float)Math.Sqrt(s.LengthSquared() * e.LengthSquared());
		// Clamped to [-1, 1] so rounding cannot make Acos return NaN.
		float angle2 = (float)Math.Acos(Math.Min(Math.Max(Vector3.Dot(s, e) / angle, -1), 1));
		return Matrix4x4.CreateFromAxisAngle(cross, angle2);
	}
}
