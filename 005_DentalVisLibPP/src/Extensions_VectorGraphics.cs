/*
 * Turns a gray image into vector geometry with a marching-squares scan at threshold 128. Every
 * corner between pixels is visited, including a border where missing pixels read as 0, and the
 * four surrounding pixels are classified as inside or outside. Each corner emits boundary segments
 * placed by linear interpolation plus triangles that fill the inside. Four parallel workers split
 * the rows and add results to concurrent bags. Segments whose endpoints match exactly are then
 * chained into polylines. The tracing entry points combine both steps, and the 2D ones also return
 * a matrix mapping pixel coordinates x to 2x - W and y to 2y - H, the doubled, centred space the
 * geometry uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.Graphics;

namespace Dental.VisLibPP;

public static partial class Extensions
{
	#region Vectorize and trace

	/// <summary>
	/// Gives the fraction along an edge from value a to value b at which threshold v is crossed.
	/// When both values lie on the same side, or are equal, it falls back to the midpoint 0.5.
	/// Example: a=0, b=255, v=128 gives 128/255 ≈ 0.502.
	/// </summary>
	internal static float tl(byte a, byte b, byte v)
	{
		if (a < v && b < v) return 0.5f;
		if (a > v && b > v) return 0.5f;
		if (a == b) return 0.5f;
		return (float)(v - a) / (b - a);
	}

	public static Tuple<List<Vector4>, List<(Vector2, Vector2, Vector2)>> Vectorize(this SoftwareImage1 @this, bool invert = false)
	{
		var lines = new ConcurrentBag<Vector4>();
		var triangles = new ConcurrentBag<(Vector2, Vector2, Vector2)>();
		// Corner rows 0..H are split into four bands. With H=9 they are j in [0,2), [2,5), [5,7)
		// and [7,10), so each row is handled exactly once.
		Parallel.For(0, 4, (thread) =>
		{
			var W = @this.Width; var H = @this.Height;
			unsafe
			{
				fixed (byte* buffer = @this.Data)
					for (var j = (H + 1) * thread / 4; j < (H + 1) * (thread + 1) / 4; j++)
						for (var i = 0; i <= W; i++)
						{
							// a, b, c and d are the pixels left-up, left-down, right-up and
							// right-down of corner (i, j). Outside the image they read as 0, which
							// closes any shape touching the border.
							var a = i > 0 && j > 0 ? buffer[i - 1 + W * (j - 1)] : (byte)0; var A = a >= 128;
							var b = i > 0 && j < H ? buffer[i - 1 + W * j] : (byte)0; var B = b >= 128;
							var c = i < W && j > 0 ? buffer[i + W * (j - 1)] : (byte)0; var C = c >= 128;
							var d = i < W && j < H ? buffer[i + W * j] : (byte)0; var D = d >= 128;

							// TL, TR, BL and BR are the centres of pixels a, b, c and d in doubled
							// coordinates: pixel (x, y) is centred at (2x+1-W, 2y+1-H).
							var TL = new Vector2((i * 2) - 1 - W, (j * 2) - 1 - H);
							var TR = new Vector2((i * 2) - 1 - W, (j * 2) + 1 - H);
							var BL = new Vector2((i * 2) + 1 - W, (j * 2) - 1 - H);
							var BR = new Vector2((i * 2) + 1 - W, (j * 2) + 1 - H);

							// Crossing points on the cell edges: CX lies between a and c, DX
							// between b and d, AX between a and b, and BX between c and d.
							var dAC = tl(a, c, 128);
							var dBD = tl(b, d, 128);
							var dAB = tl(a, b, 128);
							var dCD = tl(c, d, 128);
							var CX = TL + ((BL - TL) * dAC); var DX = TR + ((BR - TR) * dBD);
							var AX = TL + ((TR - TL) * dAB); var BX = BL + ((BR - BL) * dCD);

							// Border cells ignore invert, so segments that close shapes at the
							// image edge always keep the same direction.
							var edge = i == 0 || j == 0 || i == W || j == H;

							// Each block handles one inside pattern. One inside corner gives one
							// segment and a corner triangle; three give one segment and three
							// triangles. Two adjacent corners give a straight cut and two
							// triangles. Two diagonal corners give two segments and four
							// triangles, with the centre counted as inside. All four give two
							// triangles for the whole cell, and none gives nothing.
							if (B && !A && !D && !C)
							{
								if (edge || !invert)
									lines.Add(new Vector4(DX.X, DX.Y, AX.X, AX.Y));
								else
									lines.Add(new Vector4(AX.X, AX.Y, DX.X, DX.Y));
								triangles.Add((TR, AX, DX));
							}

							if (A && !B && !D && !C)
							{
								if (edge || !invert)
									lines.Add(new Vector4(AX.X, AX.Y, CX.X, CX.Y));
								else
									lines.Add(new Vector4(CX.X, CX.Y, AX.X, AX.Y));
								triangles.Add((TL, CX, AX));
							}
							if (C && !B && !A && !D)
							{
								if (edge || !invert)
									lines.Add(new Vector4(CX.X, CX.Y, BX.X, BX.Y));
								else
									lines.Add(new Vector4(BX.X, BX.Y, CX.X, CX.Y));
								triangles.Add((BL, BX, CX));
							}

							if (D && !B && !A && !C)
							{
								if (edge || !invert)
									lines.Add(new Vector4(BX.X, BX.Y, DX.X, DX.Y));
								else
									lines.Add(new Vector4(DX.X, DX.Y, BX.X, BX.Y));
								triangles.Add((BR, DX, BX));
							}
							if (!B && (A && D && C))
							{
								if (edge || !invert)
									lines.Add(new Vector4(AX.X, AX.Y, DX.X, DX.Y));
								else
									lines.Add(new Vector4(DX.X, DX.Y, AX.X, AX.Y));
								triangles.Add((BL, AX, TL));
								triangles.Add((BL, DX, AX));
								triangles.Add((BL, BR, DX));
							}

							if (!A && (B && D && C))
							{
								if (edge || !invert)
									lines.Add(new Vector4(CX.X, CX.Y, AX.X, AX.Y));
								else
									lines.Add(new Vector4(AX.X, AX.Y, CX.X, CX.Y));
								triangles.Add((BR, TR, AX));
								triangles.Add((BR, AX, CX));
								triangles.Add((BR, CX, BL));
							}

							if (!C && (B && A && D))
							{
								if (edge || !invert)
									lines.Add(new Vector4(BX.X, BX.Y, CX.X, CX.Y));
								else
									lines.Add(new Vector4(CX.X, CX.Y, BX.X, BX.Y));
								triangles.Add((TR, TL, CX));
								triangles.Add((TR, CX, BX));
								triangles.Add((TR, BX, BR));
							}

							if (!D && (B && A && C))
							{
								if (edge || !invert)
									lines.Add(new Vector4(DX.X, DX.Y, BX.X, BX.Y));
								else
									lines.Add(new Vector4(BX.X, BX.Y, DX.X, DX.Y));
								triangles.Add((TL, BL, BX));
								triangles.Add((TL, BX, DX));
								triangles.Add((TL, DX, TR));
							}

							if (B && A && !D && !C)
							{
								if (edge || !invert)
									lines.Add(new Vector4(DX.X, DX.Y, CX.X, CX.Y));
								else
									lines.Add(new Vector4(CX.X, CX.Y, DX.X, DX.Y));
								triangles.Add((TL, CX, DX));
								triangles.Add((TL, DX, TR));
							}

							if (D && C && !B && !A)
							{
								if (edge || !invert)
									lines.Add(new Vector4(CX.X, CX.Y, DX.X, DX.Y));
								else
									lines.Add(new Vector4(DX.X, DX.Y, CX.X, CX.Y));
								triangles.Add((CX, BL, BR));
								triangles.Add((CX, BR, DX));
							}

							if (C && A && !D && !B)
							{
								if (edge || !invert)
									lines.Add(new Vector4(AX.X, AX.Y, BX.X, BX.Y));
								else
									lines.Add(new Vector4(BX.X, BX.Y, AX.X, AX.Y));
								triangles.Add((TL, BL, BX));
								triangles.Add((TL, BX, AX));
							}

							if (D && B && !C && !A)
							{
								if (edge || !invert)
									lines.Add(new Vector4(BX.X, BX.Y, AX.X, AX.Y));
								else
									lines.Add(new Vector4(AX.X, AX.Y, BX.X, BX.Y));
								triangles.Add((AX, BX, BR));
								triangles.Add((AX, BR, TR));
							}

							// Diagonal case: the centre is counted as inside, so the two inside
							// corners are joined by a band of four triangles.
							if (B && C && !A && !D)
							{
								if (edge || !invert)
								{
									lines.Add(new Vector4(DX.X, DX.Y, BX.X, BX.Y));
									lines.Add(new Vector4(CX.X, CX.Y, AX.X, AX.Y));
								}
								else
								{
									lines.Add(new Vector4(BX.X, BX.Y, DX.X, DX.Y));
									lines.Add(new Vector4(AX.X, AX.Y, CX.X, CX.Y));
								}
								triangles.Add((TR, AX, DX));
								triangles.Add((DX, AX, CX));
								triangles.Add((DX, CX, BX));
								triangles.Add((BX, CX, BL));
							}

							if (A && D && !B && !C)
							{
								if (edge || !invert)
								{
									lines.Add(new Vector4(AX.X, AX.Y, DX.X, DX.Y));
									lines.Add(new Vector4(BX.X, BX.Y, CX.X, CX.Y));
								}
								else
								{
									lines.Add(new Vector4(DX.X, DX.Y, AX.X, AX.Y));
									lines.Add(new Vector4(CX.X, CX.Y, BX.X, BX.Y));
								}
								triangles.Add((BR, DX, BX));
								triangles.Add((BX, DX, AX));
								triangles.Add((BX, AX, CX));
								triangles.Add((CX, AX, TL));
							}

							// Fully inside cell: there is no boundary, only two triangles covering
							// the square.
							if (A && D && B && C)
							{
								triangles.Add((TL, BL, BR));
								triangles.Add((TL, BR, TR));
							}
						}
			} // unsafe
		});

		// Bag order depends on thread timing, so the order of segments and triangles can differ
		// between runs.
		return new Tuple<List<Vector4>, List<(Vector2, Vector2, Vector2)>>(lines.ToList(), triangles.ToList());
	}

	/// <summary>
	/// Consumes the list it is given, removing each segment once it is chained. Starting from the
	/// first remaining segment, it repeatedly scans for a segment with an endpoint exactly equal to
	/// the current end, follows it forward or reversed, and stops when none matches. Each step is a
	/// linear scan, so the cost is quadratic in the number of segments. Matching uses exact float
	/// equality.
	/// </summary>
	private static List<List<Vector2>> Lines2Contours(List<Vector4> lines)
	{
		var result = new List<List<Vector2>>();
		while (lines.Any())
		{
			var newContour = new List<Vector2>();

			// Records the current point, moves to the far end of the segment and removes that
			// segment.
			void tm(Vector2 newTrace, int index, ref Vector2 traceP)
			{
				newContour.Add(traceP);
				traceP = newTrace;
				lines.RemoveAt(index);
			}

			var line = lines[0]; var traceP = new Vector2(line.X, line.Y); var tracePn = new Vector2(line.Z, line.W);
			tm(tracePn, 0, ref traceP);

			var found = true;
			while (found)
			{
				found = false;
				for (var i = 0; i < lines.Count; i++)
				{
					var l = lines[i];
					if (l.X == traceP.X && l.Y == traceP.Y)
					{
						tm(new Vector2(l.Z, l.W), i, ref traceP);
						found = true;
						break;
					}
					if (l.Z == traceP.X && l.W == traceP.Y)
					{
						tm(new Vector2(l.X, l.Y), i, ref traceP);
						found = true;
						break;
					}
				}
			}
			// The last end reached is added, so a closed loop ends on its starting point.
			newContour.Add(traceP);
			result.Add(newContour);
		}
		return result;
	}

	/// <summary>
	/// Contours and triangles stay in doubled, centred coordinates, and no transform is returned.
	/// </summary>
	public static Tuple<List<List<Vector2>>, List<(Vector2, Vector2, Vector2)>> Trace3D(this SoftwareImage1 @this, bool invert = false)
	{
		var (tr, triangles) = Vectorize(@this, invert);
		return new Tuple<List<List<Vector2>>, List<(Vector2, Vector2, Vector2)>>(Lines2Contours(tr), triangles);
	}

	public static (List<List<Vector2>> contours, Matrix4x4 transform) Trace2D(this SoftwareImage1 @this, bool invert = false)
	{
		var (tr, _) = Vectorize(@this, invert);
		return (Lines2Contours(tr), Matrix4x4.CreateScale(2f) * Matrix4x4.CreateTranslation(-@this.Width, -@this.Height, 0));
	}

	public static (List<List<Vector2>> contours, List<(Vector2, Vector2, Vector2)> triangles, Matrix4x4 transform) Trace2DAndTriangles(this SoftwareImage1 @this, bool invert = false)
	{
		var (tr, tri) = Vectorize(@this, invert);
		return (Lines2Contours(tr), tri, Matrix4x4.CreateScale(2f) * Matrix4x4.CreateTranslation(-@this.Width, -@this.Height, 0));
	}

	/// <summary>
	/// Each segment contributes its start point and then its end point.
	/// </summary>
	public static (Vector2[] lines, Matrix4x4 transform) TraceLines(this SoftwareImage1 @this, bool invert = false)
	{
		var (tr, _) = Vectorize(@this, invert);
		return (tr.CombineUniformIntoArray(v => new[] { new Vector2(v.X, v.Y), new Vector2(v.Z, v.W) }), Matrix4x4.CreateScale(2f) * Matrix4x4.CreateTranslation(-@this.Width, -@this.Height, 0));
	}

	#endregion
}
