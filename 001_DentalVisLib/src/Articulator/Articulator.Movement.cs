/*
 * Computes and applies the pose of the lower articulator part, with rendering suspended
 * throughout. It gathers the geometry and proxy groups and, when selected, recomputes the
 * collision proxies. It then corrects the condylar points six ways against the proximal space and
 * keeps the cheapest pair. From that pair it sets translation, pivot and first rotation on each
 * lower decoration. Next it solves for an incisal point on the upper arch to derive a second
 * rotation, then moves the renderers, updates static collisions and debug points, and stores the
 * final matrix as the last pose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Vortice.Mathematics;
using System.Numerics;
using Dental.Utils;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System.Runtime.CompilerServices;

namespace Dental.VisLib.Articulator
{
	public partial class Articulator : ManagedEntity
	{
		public enum EMovementType
		{
			Protrusion,
			Retrusion,
			LaterotrusionRight,
			LaterotrusionLeft
		};

		/// <summary>
		/// Undefined is -1 and None is 0, so OnlyCollisions, Full and RIGHT take 1, 2 and 3 in
		/// declaration order.
		/// </summary>
		public enum ECollisionVisualization
		{
			Undefined = -1,
			None = 0,
			OnlyCollisions,
			Full,
			RIGHT,
		}

		public async Task MoveArticulator()
		{
			// The using block ends the suspension on every exit, including the early return below.
			using (new D3DApp.SuspendRenderingRegion(Target, true))
			{
				var lowerPartDecorations = GetGeometryGroup("LowerPartDecorations").ToArray();
				var incisalNeedle = GetGeometryGroup("Incisalneedle").ToArray();
				var upperArch = GetMainGeometryGroup("Frontplate").ToArray();
				var proxylleft = GetProxyGroup(LeftSide).ToArray();
				var proxylright = GetProxyGroup(RightSide).ToArray();

				// All five groups must be non-empty; the [0] indexing further down relies on this
				// check.
				if (!lowerPartDecorations.Any() || !incisalNeedle.Any() || !upperArch.Any()
					|| !proxylleft.Any() || !proxylright.Any())
					return;

				// The condylar head radius is passed as the collision parameter of each proxy
				// computation.
				decimal collision = (decimal)CondylarHeadRadius;
				// Proxies are recomputed only for a selected articulator, one at a time, each
				// saved to its DataPath with ".prx" appended.
				if (Selected)
				{
					QuickBoundingBox bb = new QuickBoundingBox(new Vector3(-11, -20, -1), new Vector3(11, 20, 5));
					foreach (var proxy in proxylleft)
					{
						await proxy.ComputeProxyAsync(collision, bb, Articulators.Library, $"{proxy.DataPath}.prx");
					}

					foreach (var proxy in proxylright)
					{
						await proxy.ComputeProxyAsync(collision, bb, Articulators.Library, $"{proxy.DataPath}.prx");
					}
				}
				// Only the first proxy of each side takes part in the collision corrections.
				var proxyleft = proxylleft[0];
				var proxyright = proxylright[0];

				// Decorations are reset before any point is read from them, so the pivot below is
				// taken in the default frame.
				foreach (var dec in lowerPartDecorations)
					dec.SetDefaultGeometry();

				Vector3 newCondylarPointLeftGlobal = ComputeCondylarPoint(LeftSide);
				Vector3 newCondylarPointRightGlobal = ComputeCondylarPoint(RightSide);

				// The incisal reference is the needle's local point (0, 0, IncisalNeedleRadius) in
				// global coordinates.
				Vector3 pointIncisal = incisalNeedle[0].PointInGlobal(new Vector3(0, 0, IncisalNeedleRadius));
				// Pivots sit at minus and plus half the intercondylar distance on the lower
				// decoration's local X axis.
				Vector3 pivotPoint = new Vector3(-IntercondylarDistance / 2, 0, 0);
				Vector3 pivotPointRight = new Vector3(IntercondylarDistance / 2, 0, 0);

				pivotPoint = lowerPartDecorations[0].PointInGlobal(pivotPoint);
				pivotPointRight = lowerPartDecorations[0].PointInGlobal(pivotPointRight);

				// Each candidate pair starts as a copy of the uncorrected points, and a skipped
				// correction leaves the copy unchanged. Modes 0 to 3 run only when neither
				// laterotrusion is positive.
				Vector3 t1left = newCondylarPointLeftGlobal;
				Vector3 t1right = newCondylarPointRightGlobal;

				//if laterotrusion is not selected perform resolution of collision in proximal space by tilt
				if (LaterotrusionLeft <= 0 && LaterotrusionRight <= 0)
					CorrectCondylarPoints(ref t1left, ref t1right, proxyleft, proxyright, LeftSide, RightSide, 0);

				Vector3 t2left = newCondylarPointLeftGlobal;
				Vector3 t2right = newCondylarPointRightGlobal;

				if (LaterotrusionLeft <= 0 && LaterotrusionRight <= 0)
					CorrectCondylarPoints(ref t2left, ref t2right, proxyleft, proxyright, LeftSide, RightSide, 1);
				
				Vector3 t3left = newCondylarPointLeftGlobal;
				Vector3 t3right = newCondylarPointRightGlobal;

				if (LaterotrusionLeft <= 0 && LaterotrusionRight <= 0)
					CorrectCondylarPoints(ref t3left, ref t3right, proxyleft, proxyright, LeftSide, RightSide, 2);
				
				Vector3 t4left = newCondylarPointLeftGlobal;
				Vector3 t4right = newCondylarPointRightGlobal;

				if (LaterotrusionLeft <= 0 && LaterotrusionRight <= 0)
					CorrectCondylarPoints(ref t4left, ref t4right, proxyleft, proxyright, LeftSide, RightSide, 3);

				Vector3 t5left = newCondylarPointLeftGlobal;
				Vector3 t5right = newCondylarPointRightGlobal;

				// Mode 4 runs whenever right laterotrusion is not positive, and mode 5 whenever
				// left laterotrusion is not positive.
				if (LaterotrusionRight <= 0)
					CorrectCondylarPoints(ref t5left, ref t5right, proxyleft, proxyright, LeftSide, RightSide, 4);

				Vector3 t6left = newCondylarPointLeftGlobal;
				Vector3 t6right = newCondylarPointRightGlobal;

				if (LaterotrusionLeft <= 0)
					CorrectCondylarPoints(ref t6left, ref t6right, proxyleft, proxyright, LeftSide, RightSide, 5);

				// Cost is four times the squared error of the intercondylar distance, plus, for
				// each candidate, the squared shift of both points from the uncorrected ones.
				// Example: with a distance of 110 and uncorrected points 112 apart, ft is 4*2*2 =
				// 16. A candidate exactly 110 apart with each point moved by 1 costs 0+1+1 = 2 and
				// wins.
				float intc = (newCondylarPointLeftGlobal - newCondylarPointRightGlobal).Length() - IntercondylarDistance;
				float ft = intc * intc * 4;
				float tc = (t1left - t1right).Length() - IntercondylarDistance;
				tc = tc * tc * 4 + (t1left - newCondylarPointLeftGlobal).LengthSquared() + (t1right - newCondylarPointRightGlobal).LengthSquared();

				float tcz = (t2left - t2right).Length() - IntercondylarDistance;
				tcz = tcz * tcz * 4 + (t2left - newCondylarPointLeftGlobal).LengthSquared() + (t2right - newCondylarPointRightGlobal).LengthSquared();
				
				float tczy = (t3left - t3right).Length() - IntercondylarDistance;
				tczy = tczy * tczy * 4 + (t3left - newCondylarPointLeftGlobal).LengthSquared() + (t3right - newCondylarPointRightGlobal).LengthSquared();
				
				float tczx = (t4left - t4right).Length() - IntercondylarDistance;
				tczx = tczx * tczx * 4 + (t4left - newCondylarPointLeftGlobal).LengthSquared() + (t4right - newCondylarPointRightGlobal).LengthSquared();
				
				float tczr = (t5left - t5right).Length() - IntercondylarDistance;
				tczr = tczr * tczr * 4 + (t5left - newCondylarPointLeftGlobal).LengthSquared() + (t5right - newCondylarPointRightGlobal).LengthSquared();
				
				float tczl = (t6left - t6right).Length() - IntercondylarDistance;
				tczl = tczl * tczl * 4 + (t6left - newCondylarPointLeftGlobal).LengthSquared() + (t6right - newCondylarPointRightGlobal).LengthSquared();

				// A positive left laterotrusion leaves only ft and the mode-4 cost tczr in the
				// contest, and a positive right one leaves only ft and tczl. If both are positive,
				// every candidate is excluded.
				if (LaterotrusionLeft > 0)
				{
					tczl = float.MaxValue;
					tc = float.MaxValue;
					tczx = float.MaxValue;
					tczy = float.MaxValue;
					tcz = float.MaxValue;
				}

				if (LaterotrusionRight > 0)
				{
					tc = float.MaxValue;
					tczr = float.MaxValue;
					tczx = float.MaxValue;
					tczy = float.MaxValue;
					tcz = float.MaxValue;
				}

				// All comparisons are strict, so a candidate loses a tie with any later one; if
				// every cost is equal, the t6 pair is chosen.
				if (ft < tc && ft < tcz && ft < tczy && ft < tczx && ft < tczr && ft < tczl)
				{
					; // use old position
				}
				else if (tc < tcz && tc < tczy && tc < tczx && tc < tczr && tc < tczl)
				{
					newCondylarPointLeftGlobal = t1left;
					newCondylarPointRightGlobal = t1right;
				}
				else if (tcz < tczy && tcz < tczx && tcz < tczr && tcz < tczl)
				{
					newCondylarPointLeftGlobal = t2left;
					newCondylarPointRightGlobal = t2right;
				}
				else if (tczy < tczx && tczy < tczr && tczy < tczl)
				{
					newCondylarPointLeftGlobal = t3left;
					newCondylarPointRightGlobal = t3right;
				}
				else if (tczx < tczr && tczx < tczl)
				{
					newCondylarPointLeftGlobal = t4left;
					newCondylarPointRightGlobal = t4right;
				}
				else if (tczr < tczl)
				{
					newCondylarPointLeftGlobal = t5left;
					newCondylarPointRightGlobal = t5right;
				}
				else
				{
					newCondylarPointLeftGlobal = t6left;
					newCondylarPointRightGlobal = t6right;
				}

				// determine the rest plane from pivot point and guiding point
				Vector3 restPlaneNormal = newCondylarPointLeftGlobal - pivotPoint;
				// The vector from left to right condyle provides both the direction for Rotation1
				// and the width error used for the sideways shift.
				Vector3 translateLeft = newCondylarPointRightGlobal - newCondylarPointLeftGlobal;

				float translateDistance = (translateLeft).Length() - IntercondylarDistance;
				foreach (var dec in lowerPartDecorations)
				{
					// Both vectors are expressed in each decoration's local frame before use.
					Vector3 d2 = dec.PointInLocal(restPlaneNormal);
					Vector3 d4 = dec.PointInLocal(translateLeft);
					dec.TranslateLocal = d2;
					// The X translation by the width error applies only during left laterotrusion.
					if (LaterotrusionLeft > 0)
						dec.TranslateGlobal = new Vector3(translateDistance, 0, 0);

                    // The pivot is placed at the right-hand half distance, offset back by the
                    // local translation.
                    dec.PivotPoint = new Vector3(IntercondylarDistance / 2, 0, 0)  - d2;
                    dec.Rotation1 = RendererBase.RotateFromToV(Vector3.UnitX, d4);
				}

				//*****************************FIND ROTATION OF INCISAL POINT*********************

				// initialize with empty optional value
				Vector3? searchedIncisalPoint = null;

				// In each upper geometry's local frame the point sought lies in the plane Z =
				// IncisalNeedleRadius. It keeps the original incisal point's distance to both
				// chosen condyles. This makes it an intersection of two circles, which has two
				// solutions, D1 and D2.
				foreach (var upper in upperArch)
				{
					// first sphere - optimal
					float fDistInc1 = (pointIncisal - newCondylarPointLeftGlobal).Length();
					// second sphare - optimal
					float fDistInc2 = (pointIncisal - newCondylarPointRightGlobal).Length();
					float fRad = IncisalNeedleRadius; //radius of a sphere in the incisal point
					Vector3 centerSphere1 = upper.PointInLocal(newCondylarPointLeftGlobal);
					Vector3 centerSphere2 = upper.PointInLocal(newCondylarPointRightGlobal);

					// Subtracting the squared height difference turns each 3D distance into the
					// squared radius of a circle in that plane.
					fDistInc1 = fDistInc1 * fDistInc1 - (centerSphere1.Z - fRad) * (centerSphere1.Z - fRad);
					fDistInc2 = fDistInc2 * fDistInc2 - (centerSphere2.Z - fRad) * (centerSphere2.Z - fRad);
					float fXDif = (centerSphere1.X - centerSphere2.X) * (centerSphere1.X - centerSphere2.X);
					float fYDif = (centerSphere1.Y - centerSphere2.Y) * (centerSphere1.Y - centerSphere2.Y);
					float fDifSphX1 = centerSphere1.X * centerSphere1.X;
					float fDifSphX2 = centerSphere2.X * centerSphere2.X;

					//the center of the spheres and the searched point are on the same plane XY where Z = 0
					//we find two points that fulfil the distance conditions but only one is in the needle sphere

					if (Math.Abs(centerSphere1.Y - centerSphere2.Y) < 0.01f)
					{
						float fYAver = (centerSphere1.Y + centerSphere2.Y) * 0.5f;
						Vector3 D1 = new Vector3((-fDistInc1 + fDistInc2 + fDifSphX1 - fDifSphX2) / (2 * (centerSphere1.X - centerSphere2.X)),
							(float)(-(Math.Sqrt(-(fDistInc1 * fDistInc1 + (fDistInc2 - fXDif) * (fDistInc2 - fXDif) - 2 * fDistInc1 * (fDistInc2 + fXDif)) * fXDif) / (2 * fXDif)) + fYAver), fRad);
						Vector3 D2 = new Vector3((-fDistInc1 + fDistInc2 + fDifSphX1 - fDifSphX2) / (2 * (centerSphere1.X - centerSphere2.X)),
							(float)((Math.Sqrt(-(fDistInc1 * fDistInc1 + (fDistInc2 - fXDif) * (fDistInc2 - fXDif) - 2 * fDistInc1 * (fDistInc2 + fXDif)) * fXDif) / (2 * fXDif)) + fYAver), fRad);

						// Later assignments win: D2 over D1 when both are inside, and later upper
						// geometries over earlier ones.
						if (IsInsideGeometry(upper, new Vector3(D1.X, D1.Y, 0)))
							searchedIncisalPoint = upper.PointInGlobal(D1);
						if (IsInsideGeometry(upper, new Vector3(D2.X, D2.Y, 0)))
							searchedIncisalPoint = upper.PointInGlobal(D2);
					}
					else
					{
						float fDet = -(fDistInc1 * fDistInc1 + (-fDistInc2 + fXDif + fYDif) * (-fDistInc2 + fXDif + fYDif) - 2 * fDistInc1 * (fDistInc2 + fXDif + fYDif));
						Vector3 D1 = new Vector3((float)((fDistInc2 * (centerSphere1.X - centerSphere2.X) + fDistInc1 * (-centerSphere1.X + centerSphere2.X)
							+ (centerSphere1.X + centerSphere2.X) * (fXDif + fYDif) - Math.Sqrt(fDet * fYDif)) / (2 * (fXDif + fYDif))),
							(float)(1 / (2 * (fXDif + fYDif) * (centerSphere1.Y - centerSphere2.Y)) *
							(-fDistInc1 * fYDif + fDistInc2 * fYDif + centerSphere1.X * Math.Sqrt(fDet * fYDif)
							- centerSphere2.X * Math.Sqrt(fDet * fYDif) + (fXDif + fYDif) * (centerSphere1.Y - centerSphere2.Y) * (centerSphere1.Y + centerSphere2.Y))), fRad);

						Vector3 D2 = new Vector3((float)((fDistInc2 * (centerSphere1.X - centerSphere2.X) + fDistInc1 * (-centerSphere1.X + centerSphere2.X)
							+ (centerSphere1.X + centerSphere2.X) * (fXDif + fYDif) + Math.Sqrt(fDet * fYDif)) / (2 * (fXDif + fYDif))),
							(float)(1 / (2 * (fXDif + fYDif) * (centerSphere1.Y - centerSphere2.Y)) *
							(-fDistInc1 * fYDif + fDistInc2 * fYDif - centerSphere1.X * Math.Sqrt(fDet * fYDif)
							+ centerSphere2.X * Math.Sqrt(fDet * fYDif) + (fXDif + fYDif) * (centerSphere1.Y - centerSphere2.Y) * (centerSphere1.Y + centerSphere2.Y))), fRad);

						if (IsInsideGeometry(upper, new Vector3(D1.X, D1.Y, 0)))
							searchedIncisalPoint = upper.PointInGlobal(D1);
						if (IsInsideGeometry(upper, new Vector3(D2.X, D2.Y, 0)))
							searchedIncisalPoint = upper.PointInGlobal(D2);
					}
				}

				if (searchedIncisalPoint.HasValue)
				{
					foreach (var upper in lowerPartDecorations)
					{
						// The angle between the original and found incisal points is measured from
						// each decoration's local origin. Its sign comes from the X component of
						// their cross product.
						Vector3 vt1 = upper.PointInLocal(pointIncisal).PatchedNormalize();
						Vector3 vt2 = upper.PointInLocal(searchedIncisalPoint.Value).PatchedNormalize();
						float fAngl = (float)Math.Acos(Vector3.Dot(vt1, vt2)) * -Math.Sign(vt1.PatchedCross(vt2).X);

						Vector3 axis = (newCondylarPointRightGlobal - newCondylarPointLeftGlobal).PatchedNormalize();
						// Acos yields NaN for a dot product outside [-1, 1]; in that case no
						// rotation is applied, about the X axis.
						if (float.IsNaN(fAngl))
						{
							fAngl = 0;
							axis = Vector3.UnitX;
						}

						upper.Rotation2 = new Vector4(axis, fAngl);
					}
				}

				// With System.Numerics row-vector order, the 90 degree Z rotation applies first,
				// then the configured shift, then the first decoration's local matrix.
				Matrix4x4 matrix = Matrix4x4.CreateRotationZ(90.0f.Deg2Rad()) *			// rotace kolem Z
					Matrix4x4.CreateTranslation(new Vector3(0.0f, OKETConfig.YShift, -OKETConfig.ZShift)) *
					lowerPartDecorations[0].GetLocalMatrix(false);   //pozice bud leva nebo prava strana								 

				MoveRenderers(matrix);

				// Static collision state and its display are refreshed only outside dynamic
				// occlusion.
				if (!_inDynamicOcclusion)
				{
					_staticCollisionM.Set(matrix);
					DisplayCollisions();
				}

				// Debug point 0 is the original incisal point, not the solved one; points 1 and 2
				// are the chosen condyles.
				await SetDebugPointAsync(0, pointIncisal);
				await SetDebugPointAsync(1, newCondylarPointLeftGlobal);
				await SetDebugPointAsync(2, newCondylarPointRightGlobal);

				_lastPose = matrix;
			}
		}
	}

}
