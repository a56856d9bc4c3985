using System.Numerics;

namespace Dental.VisLibPP
{
	public static partial class Extensions
	{
		/// <summary>
		/// Where the ray meets the plane; the point is written only on a hit, so on a miss it
		/// keeps the value it came with.
		/// </summary>
		public static bool Intersects(this Vortice.Mathematics.Ray @this, Plane p, ref Vector3 pt)
		{
			if (!Extensions2.Intersects(@this, p, out Vector3 hit))
				return false;
			pt = hit;
			return true;
		}
	}
}
