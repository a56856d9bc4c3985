using System.Collections.Generic;
using System.Numerics;

namespace Dental.VisLibPP
{
	public static partial class Extensions
	{
		/// <summary>
		/// Splits a line stored as closed loops, each ending with its first point again, into those
		/// loops (closing point included). Points after the last closed loop come as one open loop.
		/// </summary>
		public static IEnumerable<Vector3[]> SplitIntoLoops(this IEnumerable<Vector3> points)
		{
			var loop = new List<Vector3>();
			foreach (var p in points)
			{
				loop.Add(p);
				if (loop.Count > 1 && p == loop[0])
				{
					yield return loop.ToArray();
					loop.Clear();
				}
			}
			if (loop.Count > 0) yield return loop.ToArray();
		}
	}
}
