/*
 * Builds a scaled 2D outline drawing of a support from its numeric parameters: a vertical column,
 * a tilted arm ending in a narrowed tip, a zigzag mesh, crossbar shapes and a set of dimension and
 * angle arrows. Each point-list and size property is built with UIAutoCompute.Get from the source
 * properties it lists and a lambda that turns their values into the result. Those lambdas also
 * move the arrows as a side effect, so an arrow's position is whatever the last run of its owning
 * lambda computed. All shapes share one origin, x and Y, derived from the same parameters, which
 * keeps them aligned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dental.Utils.Controls;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using OxyPlot;
using Vortice.Mathematics;
using static Dental.Utils.MVVM.ManagedProperties.UIAutoCompute;
using Color = Vortice.Mathematics.Color;
using Point = Windows.Foundation.Point;
using Dental.VisLib;
using Dental.Utils;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP;


namespace Dental.CAD.ViewModels.PrSt
{
	public class PSPresetVM : PropertyChangedBase
	{
		/// <summary>
		/// Negated and multiplied by Scale, this offsets the Arrow3 and Arrow4 labels away from the
		/// tip.
		/// </summary>
		public const float Sideshift = 3.0f;
		/// <summary>
		/// Scaled by Scale times sin(angle), this gives a lower bound for the horizontal origin;
		/// scaled by Scale alone, it is Arrow2's label offset.
		/// </summary>
		private const float	ExtraShift = 4.0f;
		/// <summary>
		/// Because x makes the mesh centre px equal to max(MeshSize, ExtraShift·s·sin a), the
		/// mesh's left edge px − 30 never falls below zero.
		/// </summary>
		private const int	MeshSize = 30;			// mesh size is 30x30 system units
		

		/// <summary>
		/// Closed outline of column, arm and tip; its first and last points are both (x − r, Y).
		/// </summary>
		public readonly UIPropertyC<List<Point>>	SupportPoints;
		public readonly UIPropertyC<List<Point>>	MeshPoints;
		public readonly UIPropertyC<List<Point>>	CrossbarPoints1;
		public readonly UIPropertyC<List<Point>>	CrossbarPoints3;
		public readonly UIPropertyC<List<Point>>	CrossbarPoints4;

		/// <summary>
		/// Drawing extents, in the same scaled units as the point lists.
		/// </summary>
		public readonly UIPropertyS<Double>			TotalHeight;
		public readonly UIPropertyS<Double>			TotalWidth;

		public readonly UIPropertyC<string>			SupportColor;
		public readonly UIPropertyC<string>			MeshColor;

		/// <summary>
		/// Arrow1 and Arrows 3 to 6 are positioned by the SupportPoints lambda, Arrow7 by
		/// CrossbarPoints1, Arrow8 by CrossbarPoints3 and Arrow2 by MeshPoints.
		/// </summary>
		public readonly DimensionArrow				Arrow1;
		public readonly DimensionArrow				Arrow2, Arrow3, Arrow4;
		public readonly AngleArrow					Arrow5, Arrow6;
		public readonly DimensionArrow				Arrow7;
		public readonly DimensionArrow				Arrow8;

		public readonly Property<double>			Height1		= new	(null);
		public readonly Property<double>			Height2		= new	(null);
		public readonly Property<double>			Diameter	= new	(null);
		public readonly Property<double>			Angle		= new	(null);
		public readonly Property<double>			TipLength	= new	(null);
		public readonly Property<double>			MinDepth	= new	(null);
		public readonly Property<double>			MinDiameter = new	(null);
		/// <summary>
		/// Scale starts at 1.0; every length below is multiplied by it, while the 70-unit top
		/// margin and the mesh's 30/40-unit offsets are not.
		/// </summary>
		public readonly Property<double>			Scale		= new	(1.0);
		public readonly Property<double>			CrossbarH	= new	(null);
		public readonly Property<double>			CrossbarV	= new	(null);


		public PSPresetVM ()
		{
			// The arrows are created before any computed property, because the lambdas below
			// dereference them.
			Arrow1		= new	();
			Arrow2		= new	();
			Arrow3		= new	();
			Arrow4		= new	();
			Arrow5		= new	();
			Arrow6		= new	();
			Arrow7		= new	();
			Arrow8		= new	();

			VisLibPP.XMLUtils.Style	style	= StyleManager.Instance ["UnitedScene:Default"];
			// A missing style or colour falls back from DiffuseFront to Diffuse and then to red.
			Color			color	= style?.DiffuseFront?.Color ?? style?.Diffuse?.Color ?? new Color (Vortice.Mathematics.Colors.Red);

			// Keeps the RGB values and sets alpha to 127, so the mesh colour is about half
			// transparent.
			color		= new Color (color.R, color.G, color.B, (byte)127);
			SupportColor	= new (UID("SupportColor"),	new (defaultValue: "#FF0000"));
			MeshColor		= new (UID("MeshColor"),	new (defaultValue: color.ToAlphaHexString ()));

			SupportPoints	= new (UID("SupportPoints"),	Get (Diameter, Height1, Height2, Angle, TipLength, MinDiameter, Scale, CrossbarH,								(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							r		= d * s / 2;
				Double							h1f		= h1 * s;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							mdf		= md * s;
				Double							hmdf	= mdf / 2;
				// cos(π − a) equals −cos a and sin(π − a) equals sin a, so (cosa, −sina) is the
				// arm's direction toward smaller Y.
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);

				// Worked example with a = 60, s = 1, h2 = 10, tl = 5 and md = 2: cosa = −0.5, so x
				// = −(13·(−0.5) − max(30, 3.46)) = 36.5.
				double							x		= -((h2f + tlf - mdf) * cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				// The baseline sits 70 units beyond the combined scaled heights; with h1 = 20, h2
				// = 10 and tl = 5, Y = 105.
				double							Y		= h1f + h2f + tlf + 70;
				// The base edge and the right side of the column, which rises h1f from the
				// baseline.
				List<Point>						result	= new ()	{
																		new Point (x - r, Y),
																		new Point (x + r, Y),
																		new Point (x + r, Y -h1f)
																	};

				Arrow1.StartX.Set		(x - r, false, true, true);	Arrow1.StartY.Set		(Y - 5, false, true, true);	Arrow1.EndX.Set		(x + r, false, true, true);	Arrow1.EndY.Set		(Y - 5, false, true, true);	Arrow1.Text.Set ("⌀" + d.ToString ("0.0#"), false, true, true);

				// Nine arc points of radius r around the column top (x, Y − h1f) round the corner
				// from the column's right side toward the arm.
				Int32							n				= 10;
				for (Int32 i = 1; i < n; i++)
				{
					Double						b = (Math.PI / 2 - angle) * i / n;
					result.Add (new Point (x + r * Math.Cos (b), Y - h1f - r * Math.Sin (b)));
				}

				// (px, py) is the arm's end after length h2f along its direction.
				Double							px		= x + h2f * cosa;
				Double							py		= Y - h1f - h2f * sina;
				// These equal −sin a and −cos a, so (rcosa, −rsina) is perpendicular to the arm;
				// adding r times it gives the arm's two edges.
				Double							rcosa	= Math.Cos (Math.PI * 3 / 2 - angle);
				Double							rsina	= Math.Sin (Math.PI * 3 / 2 - angle);
				result.Add (new Point (x - r * rcosa, Y - h1f + r * rsina));
				result.Add (new Point (px - r * rcosa, py + r * rsina));
				// At the tip end the half-width shrinks from r to half of the scaled MinDiameter,
				// which tapers the tip.
				result.Add (new Point (px + tlf * cosa - hmdf * rcosa, py - tlf * sina + hmdf * rsina));
				result.Add (new Point (px + tlf * cosa + hmdf * rcosa, py - tlf * sina - hmdf * rsina));
				result.Add (new Point (px + r * rcosa, py - r * rsina));
				result.Add (new Point (x + r * rcosa, Y - h1f - r * rsina));
				result.Add (new Point (x -r, Y - h1f));
				result.Add (new Point (x -r, Y));

				// Arrow3 spans the tip end's width, Arrow4 runs along the tip, Arrow5 marks the
				// arm angle and Arrow6 marks its complement. Labels use the format 0.0#, so 3
				// shows as 3.0 and 1.234 as 1.23.
				Arrow3.StartX.Set		(px + tlf * cosa + hmdf * rcosa, false, true, true);	Arrow3.StartY.Set		(py - tlf * sina - hmdf * rsina, false, true, true);	Arrow3.EndX.Set		(px + tlf * cosa - hmdf * rcosa, false, true, true);	Arrow3.EndY.Set		(py - tlf * sina + hmdf * rsina, false, true, true);	Arrow3.Text.Set ("⌀" + md.ToString ("0.0#"), false, true, true);	Arrow3.Sideshift.Set (- Sideshift * s, false, true, true);
				Arrow4.StartX.Set		(px + tlf * cosa, false, true, true);									Arrow4.StartY.Set		(py - tlf * sina, false, true, true);									Arrow4.EndX.Set		(px, false, true, true);												Arrow4.EndY.Set		(py, false, true, true);												Arrow4.Text.Set (tl.ToString ("0.0#"), false, true, true);			Arrow4.Sideshift.Set (- Sideshift * s, false, true, true);
				// The angle label uses the invariant culture, so the decimal separator does not
				// depend on the user's locale.
				Arrow5.StartX.Set		(x, false, true, true);													Arrow5.StartY.Set		(Y - h1f + h2f, false, true, true);										Arrow5.CenterX.Set	(x, false, true, true);												Arrow5.CenterY.Set	(Y - h1f, false, true, true);											Arrow5.EndX.Set		(x - h2f * cosa, false, true, true);									Arrow5.EndY.Set		(Y - h1f + h2f * sina, false, true, true);								Arrow5.Text.Set ("[" + a.ToString (CultureInfo.InvariantCulture) + $"{Resources.GetString ("Unit_DEG")};90{Resources.GetString ("Unit_DEG")}]", false, true, true);
				Arrow6.StartX.Set		(x + h2f * 0.5 * cosa, false, true, true);								Arrow6.StartY.Set		(Y - h1f - h2f * 0.5 * sina, false, true, true);						Arrow6.CenterX.Set	(x, false, true, true);												Arrow6.CenterY.Set	(Y - h1f, false, true, true);											Arrow6.EndX.Set		(x, false, true, true);													Arrow6.EndY.Set		(Y - h1f - h2f * 0.5, false, true, true);

				return result;
			}));
			// A copy of the column rectangle shifted right by CrossbarH·s.
			CrossbarPoints1	= new (UID("CrossbarPoints1"),	Get (Diameter, Height1, Height2, Angle, TipLength, MinDiameter, Scale, CrossbarH,								(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							r		= d * s / 2;
				Double							h1f		= h1 * s;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							mdf		= md * s;
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);
				Double							chs		= ch * s;

				double							x		= -((h2f + tlf - mdf) * cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				double							Y		= h1f + h2f + tlf + 70;
				List<Point>						result	= new ()	{
																		new Point (x + r + chs, Y),
																		new Point (x - r + chs, Y),
																		new Point (x - r + chs, Y - h1f),
																		new Point (x + r + chs, Y - h1f),
																	};

				// Dimensions the horizontal shift along the baseline, drawn without its main line.
				Arrow7.StartX.Set		(x, false, true, true);		Arrow7.StartY.Set		(Y, false, true, true);		Arrow7.EndX.Set		(x + chs, false, true, true);	Arrow7.EndY.Set		(Y, false, true, true);		Arrow7.Text.Set (ch.ToString ("0.0#"), false, true, true);	Arrow7.Sideshift.Set (2 * s, false, true, true);	Arrow7.ShowMainLine.Set (false, false, true, true);

				return result;
			}));
			// A slanted quadrilateral from x + chs to x + 1.5·chs. Its centre line goes from Y −
			// h1f/2 + cvs/2 back to Y − h1f/2, a slope of cvs/chs.
			CrossbarPoints3	= new (UID("CrossbarPoints3"),	Get (Diameter, Height1, Height2, Angle, TipLength, MinDiameter, Scale, CrossbarH, CrossbarV,						(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch, Double cv)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							r		= d * s / 2;
				Double							h1f		= h1 * s;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							mdf		= md * s;
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);
				Double							chs		= ch * s;
				Double							cvs		= cv * s;

				double							x		= -((h2f + tlf - mdf) * cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				double							Y		= h1f + h2f + tlf + 70;

				double							cv2		= -cvs / 2;
				// This widens the half-thickness so that a bar with slope cv/ch keeps thickness
				// 2r; with cv = ch, drm ≈ 1.414·r. When ch is 0 and cv is not, the cosine is near
				// zero and drm becomes very large.
				double							drm		= r / Math.Cos (Math.Atan2 (cv, ch));
				Double							h1f2	= h1f / 2;

				// A vertical dimension of length cvs at x + chs; its fixed −50 label offset is not
				// scaled.
				Arrow8.StartX.Set		(x + chs, false, true, true);	Arrow8.StartY.Set		(Y - h1f / 2 + cv2, false, true, true);	Arrow8.EndX.Set		(x + chs, false, true, true);	Arrow8.EndY.Set		(Y - h1f / 2 - cv2, false, true, true);	Arrow8.Text.Set (cv.ToString ("0.0#"), false, true, true);	Arrow8.Sideshift.Set (-50, false, true, true);	Arrow8.ShowMainLine.Set (false, false, true, true);

				List<Point>						result	= new ()	{
																		new Point (x + chs, Y - h1f2 - cv2 - drm),
																		new Point (x + chs, Y - h1f2 - cv2 + drm),
																		new Point (x + chs * 1.5, Y - h1f2 + drm),
																		new Point (x + chs * 1.5, Y - h1f2 - drm)
																	};

				return result;
			}));
			// A bar from x to x + chs whose centre moves from Y − h1f/2 + cvs/2 to Y − h1f/2 −
			// cvs/2; it meets the CrossbarPoints3 bar at x + chs.
			CrossbarPoints4	= new (UID("CrossbarPoints4"),	Get (Diameter, Height1, Height2, Angle, TipLength, MinDiameter, Scale, CrossbarH, CrossbarV,						(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch, Double cv)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							r		= d * s / 2;
				Double							h1f		= h1 * s;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							mdf		= md * s;
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);
				Double							chs		= ch * s;
				Double							cvs		= cv * s;

				double							x		= -((h2f + tlf - mdf) * cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				double							Y		= h1f + h2f + tlf + 70;

				double							cv2		= -cvs / 2;
				double							drm		= r / Math.Cos (Math.Atan2 (cv, ch));

				List<Point>						result	= new ()	{
																		new Point (x, Y - h1f / 2 - cv2 - drm),
																		new Point (x, Y - h1f / 2 - cv2 + drm),
																		new Point (x + chs, Y - h1f / 2 + cv2 + drm),
																		new Point (x + chs, Y - h1f / 2f + cv2 - drm)
																	};
				return result;
			}));															

			// Here md is MinDepth, not MinDiameter.
			MeshPoints		= new (UID("MeshPoints"),		Get (Diameter, Height1, Height2, Angle, TipLength, MinDepth, Scale, CrossbarH,								(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							h1f		= h1 * s;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							mdf		= md * s;
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);
				double							x		= -((h2f + tlf - mdf) * cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				double							Y		= h1f + h2f + tlf + 70;
				List<Point>						result	= new ();

				// The point at distance h2f + tlf − mdf along the arm, which is mdf short of the
				// tip; substituting x gives px = max(30, 4·s·sin a).
				Double							px		= x + (h2f + tlf - mdf) * cosa;
				Double							py		= Y - h1f - (h2f + tlf - mdf) * sina;

				// Arrow2 runs from the tip end back to (px, py), so its length is the scaled
				// MinDepth.
				Arrow2.StartX.Set		(x + (h2f + tlf) * cosa, false, true, true);	Arrow2.StartY.Set		(Y - h1f - (h2f + tlf) * sina, false, true, true);	Arrow2.EndX.Set		(px, false, true, true);	Arrow2.EndY.Set		(py, false, true, true);	Arrow2.Text.Set (md.ToString ("0.0#"), false, true, true);	Arrow2.Sideshift.Set (ExtraShift * s, false, true, true);

				result.Add (new Point (px + 30, py));
				result.Add (new Point (px - 30, py));

				// Seven points at i = −30 to 30; odd multiples of ten, including negative ones (−3
				// & 1 is 1), sit at py − 30 and even ones at py − 40, which forms a zigzag.
				for (int i = -30; i <= MeshSize; i += 10)
					result.Add (new Point (px + i, py - 30 - ((i / 10 & 1) == 1 ? 0 : 10)));
				return result;
			}));
			// This equals Y plus 2·s; with h1 = 20, h2 = 10, tl = 5 and s = 1 it gives 107.
			TotalHeight		= new (UID("TotalHeight"),		Get (Height1, Height2, TipLength, Scale,													(Double h1, Double h2, Double tl, Double s)=>	(h1 + h2 + tl + 2) * s + 70));
			TotalWidth		= new (UID("TotalWidth"),		Get (Diameter, Height1, Height2, Angle, TipLength, MinDepth, Scale, CrossbarH,							(Double d, Double h1, Double h2, Double a, Double tl, Double md, Double s, Double ch)=>	{
				Double							angle	= a / 180.0 * Math.PI;
				Double							h2f		= h2 * s;
				Double							tlf		= tl * s;
				Double							cosa	= Math.Cos (Math.PI - angle);
				Double							sina	= Math.Sin (Math.PI - angle);
				// Unlike the other lambdas, mdf is not subtracted here; with a = 60, s = 1, h2 =
				// 10, tl = 5 and ch = 10, x = 37.5 and the width is 10 + 37.5 + 50 = 97.5.
				Double							x		= -((h2f + tlf)* cosa - Math.Max (MeshSize, ExtraShift * s * sina));
				return ch * s + x + 50;
			}));
		}
	}
}
