/*
 * Image and mesh helpers. Images can be saved as PNG through encoder delegates exposed on D3DApp,
 * and gray images can be remapped through a lookup table. Mesh volume is computed from a
 * renderer's triangles, and there are small conversions for vectors and ID arrays.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;
using Vortice.Mathematics;
using Dental.Utils.Core.IO;
using Dental.Utils.Core;
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Microsoft.UI.Xaml;
using Windows.UI.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Dental.VisLibPP
{
	public static partial class Extensions
	{
		/// <summary>
		/// If no encoder is set, or it returns null, nothing is written and an already completed
		/// task is returned.
		/// </summary>
		public static Task SaveAsync(this SoftwareImage1 @this, string path) => D3DApp.EncodeAsGrayScalePNG?.Invoke(@this) is { } png ? DataStorage.WriteFileAsync(path, png.Data) : Task.CompletedTask;
		public static Task SaveAsync(SoftwareImage4 @this, string path) => D3DApp.EncodeAsPNG?.Invoke(@this) is { } png ? DataStorage.WriteFileAsync(path, png.Data) : Task.CompletedTask;

		public static Color ToColor(this Color4 @this) => new(@this);

		/// <summary>
		/// Maps every gray value through the lookup image: value v becomes the lookup's byte v. No
		/// lookup leaves the image as it is.
		/// </summary>
		public static void ApplyLookup(this SoftwareImage1 @this, SoftwareImage1 lookup)
		{
			if (lookup == null) return;
			var data = @this.Data;
			var table = lookup.Data;
			for (int i = 0; i < data.Length; i++)
				data[i] = table[data[i]];
		}

		/// <summary>
		/// A non-null zero vector becomes null; any other value, including null, passes through.
		/// </summary>
		public static Vector3? NullZero(this Vector3? @this) => @this != null && @this.Value.IsZero() ? null : @this;

		public static float Volume(this RendererBase ren)
		{
			var volume = 0f;
			var pos = ren.ExtVertices.Select(v => v.Position).ToArray();
			// A renderer without indices lists its triangles vertex by vertex.
			var idx = ren.ExtIndices ?? Enumerable.Range(0, pos.Length).ToArray();

			// Each triangle forms a tetrahedron with the origin whose signed volume is
			// p1·(p2×p3)/6. Over a closed mesh these sum to the enclosed volume, and the absolute
			// value removes the dependence on winding. Example: (1,0,0), (0,1,0), (0,0,1) gives
			// 1/6. Indices left over after the last full triple are ignored.
			for (var i = 2; i < idx.Length; i += 3)
			{
				var p321 = pos[idx[i - 2]];
				var p322 = pos[idx[i - 1]];
				var p323 = pos[idx[i]];
				volume += Vector3.Dot(p321, Vector3.Cross(p322, p323)) / 6f;
			}
			return Math.Abs(volume);
		}

		public static uint ToSingleId(this uint[] ids)
		{
			// An empty array or one with more than one element logs a message and returns 0.
			if (ids.Length == 1) return ids.First();
			RunningLog.Instance.WriteLine("{0} *** cannot convert an array of IDs to a single ID", nameof(ToSingleId));
			return 0;
		}
	}
}
