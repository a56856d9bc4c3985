using Dental.Utils;
using Dental.Utils.Core.Async;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Colors = Vortice.Mathematics.Colors;

namespace Dental.CAD.Logic.PrSt
{
	public partial class PrintStudioPlatform : IPrintStudioChecked
	{
		/// <summary>
		/// Index of this platform in PrintStudioCore.Platforms.
		/// </summary>
		/// <remarks>
		/// Used exclusively private, hense no need for an extra member variable.
		/// </remarks>
		private int PlatformIndex => PrintStudioCore.Instance.Platforms.IndexOf(this);

		/// <summary>
		/// Fixes connectors that interconnect the plungers.
		/// </summary>
		public async Task UpdateConnectorsAsync()
		{
			float totalVolume = 0;
			PrintStudioPlunger[] plungers = Plungers.ToArray();
			int n = plungers.Length;

			// Update plunger display names
			for (int i = 0; i < n; i++)
			{
				PrintStudioPlunger s = plungers[i];
				s.DisplayName.Set(Resources.GetString("Message_PS_PlungerXOutPlatform", i + 1));
			}

			// Fix number of units by using optimal values. Also see:
			// * "PrintStudioCore.ComputeSuggestedDentalObjectCounts",
			// * "PrintStudioPlunger.PlungerRadius12U"
			int units = n == 3 ? 6 : (n == 2 ? 9 : 12);
			foreach (PrintStudioPlunger plu in plungers)
			{
				plu.Units.Set(units);

				// Also update collision flag while we're at it
				bool collides = false;
				foreach (PrintStudioPlunger test in plungers)
				{
					if (plu == test) continue;
					var dist = plu.Shift.Value - test.Shift.Value;
					// Collision is tested in the platform plane only; Z differences are ignored.
					dist.Z = 0;
					collides |= dist.Length() < plu.Radius.Value + test.Radius.Value;
				}

				// Prevent collision with muffle
				var pluP = plu.Shift.Value;
				var pluDist2Ctr = pluP.Length();
				var pluR = plu.Radius.Value;
				var mufR = Radius.Value;
				// A plunger collides with the muffle when its outer edge plus the required
				// clearance reaches past the muffle radius; e.g. shift 20, radius 10, clearance 2
				// needs a muffle radius of at least 32.
				collides |= mufR < pluDist2Ctr + pluR + Parent.ActualCollisionDToMuffle;

				// Check out T4A "at all costs" constrains
				if (PrintStudioCore.Trix4AllMode() && !collides)
					collides |= CollidesWithT4ABaseRecession(pluP.XY(), pluR);

				if (plu.PlungerMesh is { } r)
					await r.Colliding.SetAsync(collides);

				plu.PlungerCollisionsDetected.Set(collides);
			}

			// Hide connector mesh when wanted
			if (Parent.ShowConnectors.Value == false) n = 0;
			// Connectors are also hidden while MeshBeforeSupports is set.
			if (MeshBeforeSupports != null) n = 0;

			// Create if required
			D3DApp target = App.Current.D3DMain;
			if (n > 1)
			{
				int bound = n;
				// Two plungers would otherwise get two identical connectors a→b and b→a; three or
				// more form a closed loop via the modulo below.
				if (bound == 2) bound = 1; // Two plungers need a single connector
				// Reuses the existing renderers only when their count equals bound; otherwise
				// empty slots are created in the loop.
				CorelessMeshRenderer[] connectors = GetConnectors(bound);
				for (int i = 0; i < bound; i++)
				{
					// Compute connector points
					PrintStudioPlunger a = plungers[i];
					PrintStudioPlunger b = plungers[(i + 1) % n];
					CorelessMeshRenderer c = connectors[i];
					if (c == null)
					{
						c = new CorelessMeshRenderer(target, App.Current.D3DMain.CylinderGeometry.Value)
						{
							CurrentToolObject = eToolObject.ConnectorMesh
						};
						c.FillBuffers();
						target.VList.Add(c);
						connectors[i] = c;
					}
					(Vector3 P, Vector3 Q) = ComputeConnectorPoints(a, b);
					Vector3 Diff = Q - P;
					// Sums connector lengths only; the cross-section is applied when the mass is
					// computed at the end.
					totalVolume += Diff.Length();

					// Show connector
					c.TransformAsShape(P, Q, 1);
				}
				await SetConnectorsAsync(connectors);
			}
			else await SetConnectorsAsync(null);

			// Update 3D text labels
			UpdateLabel();

			// Update plunger rings
			await UpdateRingsAsync();

			// Update mass usage
			float channelThickness = 1, usedMaterial = totalVolume * channelThickness * channelThickness * MathF.PI * 0.00097f;
			ChannelsMassUsage.Set(usedMaterial);
		}

		/// <summary>
		/// Updates the 3d text labels visible on the muffle bottom.
		/// </summary>
		public void UpdateLabel()
		{
			PrintStudioPlunger[] plungers = Plungers.ToArray();
			CorelessMeshRenderer renderer = TextLabels.Value;
			if (renderer != null)
			{
				var height = 3 * PrintStudioAux.Instance.LabelScale;
				var fadeDistance = 4.5f * PrintStudioAux.Instance.LabelScale;
				float? angle = null; Vector3 shift = Vector3.Zero;

				// Find position with maximum distance to plunger and muffle boundaries.
				// "halfRadius == 0" treats the inner most position in its own round.
				for (int halfRadius = 0; halfRadius <= 10; halfRadius++)
				{
					// Candidate label positions are tried on 11 rings from the center out to one
					// unit inside the muffle radius, with 36 directions per ring, 10 degrees
					// apart.
					float addRadius = (Radius.Value - 1) * halfRadius / 10;
					for (int fanIndex = 0; fanIndex < (halfRadius == 0 ? 1 : 36); fanIndex++)
					{
						float addAngle = 2 * MathF.PI * fanIndex / 36;
						float x = (float)(addRadius * Math.Cos(addAngle));
						float y = (float)(addRadius * Math.Sin(addAngle));

						// Check plunger collision checking
						bool collisionsFree = true;
						foreach (var plu in plungers)
						{
							Vector3 xy = new Vector3(x, y, 0);
							// The label keeps fadeDistance (4.5 × LabelScale) clear of every
							// plunger edge; squared lengths avoid a square root.
							if ((xy - plu.Shift.Value).LengthSquared() < (plu.Radius.Value + fadeDistance) * (plu.Radius.Value + fadeDistance))
							{
								collisionsFree = false;
								break;
							}
						}
						if (!collisionsFree)
						{
							continue; // next footer
						}

						// Check out T4A "at all costs" constrains
						if (PrintStudioCore.Trix4AllMode() && CollidesWithT4ABaseRecession(new Vector2(x, y), height))
						{
							continue; // next footer
						}

						// All checks passed, accept position
						angle = addAngle;
						shift = new Vector3(x, y, 0);
						break; // stop fan loop
					}
					if (angle.HasValue)
					{
						break; // stop radius loop
					}
				}

				// When no position is free the label stays unrotated at the platform shift.
				renderer.PostWorld = Matrix4x4.CreateRotationZ(angle ?? 0) * Matrix4x4.CreateTranslation((Shift.Value ?? Vector3.Zero) + shift);
			}
		}

		/// <summary>
		/// Updates the plunger rings visible on the muffle bottom.
		/// </summary>
		/// <remarks>
		/// Recreates if nessessary.
		/// </remarks>
		public async Task UpdateRingsAsync(bool enforce = false)
		{
			// Get plungers
			bool t4a = PrintStudioCore.Trix4AllMode();
			PrintStudioPlunger[] plungers = Plungers.ToArray();

			// Update plunger rings
			D3DApp target = App.Current.D3DMain;
			var rings = new List<CorelessMeshRenderer>(PlungerRings.Value);
			bool changedList = false;
			// Rings are only built for plungers from index 1 on; plunger at index pIdx gets pIdx
			// concentric rings, so the first plunger has none and the third has two.
			for (int pIdx = 1; pIdx < plungers.Length; pIdx++)
			{
				var plu = plungers[pIdx];
				var world = plu.PlungerMesh?.World ?? plu.ComputeWorldTransformation();
				var rotAngle = MathF.Atan2(world.M21, world.M11);
				var pluCtr = plu.Shift.Value.XY();
				// Ring renderers are stored one slot per plunger starting at plunger 1, so the
				// ring of plunger pIdx lives at rings[pIdx - 1].
				int rrIdx = pIdx - 1;
				var ring = rrIdx < rings.Count ? rings[rrIdx] : null;
				var vs = new List<Vertex>();
				var @is = new List<int>();

				// Create rings
				for (int rIdx = 0; rIdx < pIdx; rIdx++)
				{
					bool firstRing = (rIdx == 0);
					// The first ring of a plunger uses the inner radius 7.905, every further ring
					// the outer radius 9.435; the same pair is used for the other plungers' rings
					// in the cut test below.
					float radius = firstRing ? 7.905f : 9.435f;
					if (t4a)
					{
						// Find out range to draw
						CollideRingWithT4ABaseRecession(pluCtr, radius + 0.25f + 0.2f, out var a0, out var a1);
						var arcs = new List<float[]> { new[] { a0, a1 } };

						// Bar overlaps with other plungers if the drawn plunger itself uses a 2-leg bar
						// NOTE When another plunger uses the 2-leg variant too, this is identical to calling once
						// NOTE assuming that any 2-leg one is connected through 2 bar segments as well
						for (int otherPIdx = 1; otherPIdx < plungers.Length; otherPIdx++)
						{
							var isSame = otherPIdx == pIdx;
							if (isSame) continue;

							// Only the plunger at index 2 cuts its rings against the rings of
							// other plungers; otherHas2 is computed but not used for the decision.
							var thisHas2 = pIdx == 2;
							var otherHas2 = otherPIdx == 2;
							bool doCut = thisHas2;
							if (!doCut) continue;

							var otherPlu = plungers[otherPIdx];
							var otherPluCtr = otherPlu.Shift.Value.XY();
							for (int otherRIdx = 0; otherRIdx < otherPIdx; otherRIdx++)
							{
								float otherRadius = otherRIdx == 0 ? 7.905f : 9.435f;
								if (CollideRings(pluCtr, radius + 0.25f, otherPluCtr, otherRadius + 0.25f + 0.2f, out var c0, out var c1))
								{
									// Split arcs
									var splitArcs = new List<float[]>();
									foreach (var arc in arcs)
									{
										var newSplitArcs = SplitArc(arc[0], arc[1], c0, c1);
										splitArcs.AddRange(newSplitArcs);
									}
									arcs = splitArcs;
								}
							}
						}

						// Check connectors by cutting arcs when collides
						for (int otherPIdx = 0; otherPIdx < plungers.Length; otherPIdx++)
						{
							var isSame = otherPIdx == pIdx;
							if (isSame) continue;

							var otherPlu = plungers[otherPIdx];
							var otherPluCtr = otherPlu.Shift.Value.XY();
							if (CollideRings(pluCtr, radius + 0.25f, otherPluCtr, otherPlu.Radius.Value + 0.25f + 0.2f, out var c0, out var c1))
							{
								// Split arcs
								var splitArcs = new List<float[]>();
								foreach (var arc in arcs)
								{
									var newSplitArcs = SplitArc(arc[0], arc[1], c0, c1);
									splitArcs.AddRange(newSplitArcs);
								}
								arcs = splitArcs;
							}
						}

						// Create torus meshes
						arcs = arcs
							.Select(arc => new[] { NormalizeAngle(arc[0] + rotAngle), NormalizeAngle(arc[1] + rotAngle) }) // Rotate arcs afterwards
							.ToList();
						foreach (var arc in arcs)
						{
							GeometricPrimitives.GenerateTorus(vs, @is, Matrix4x4.Identity, Colors.White, radius, 0.25f, Parent.RingsHeight.Value, 50, 0, false, arc[0], arc[1]);
						}
					}
					else GeometricPrimitives.GenerateTorus(vs, @is, Matrix4x4.Identity, Colors.White, radius, 0.25f, Parent.RingsHeight.Value, 50, 0, true, 0, 0);
				}

				// Create renderer or update the existing one
				if (ring == null)
				{
					ring = new CorelessMeshRenderer(target)
					{
						ExtVertices = vs.ToArray(),
						ExtIndices = @is.ToArray()
					};
					ring.FillBuffers();
					await RendererBase.InitRendererAsync(ring);
					target.Register(ring);
					await ring.RefreshToStyle(Style.Invisible);

					if (pIdx < rings.Count) rings[pIdx] = ring;
					else rings.Add(ring);
					changedList = true;
				}
				else
				{
					ring.ExtVertices = vs.ToArray();
					ring.ExtIndices = @is.ToArray();
					ring.FillBuffers();
				}
				ring.World = world;
			}
			// Drops surplus ring renderers when plungers were removed; with zero or one plunger
			// the list ends empty.
			while (rings.Count > Math.Max(0, plungers.Length - 1))
			{
				rings.RemoveAt(rings.Count - 1);
				changedList = true;
			}

			// Assign changed list
			if (changedList)
			{
				await PlungerRings.SetAsync(rings.ToArray(), false);
			}
		}

		private float NormalizeAngle(float a)
		{
			while (a < 0) a += MathF.PI * 2;
			while (a >= MathF.PI * 2) a -= MathF.PI * 2;
			return a;
		}

		private static float ToRad(int deg) => deg * MathF.PI / 180f;

		// Which side of the edge a-b the point p lies on (the 2D cross product).
		private static float Sign(Vector2 p, Vector2 a, Vector2 b) => (p.X - b.X) * (a.Y - b.Y) - (a.X - b.X) * (p.Y - b.Y);

		// The common part of [a0, a1] and [b0, b1]: none, or one range (zero length when they only touch).
		private static List<float[]> IntersectRanges(float a0, float a1, float b0, float b1)
		{
			float lo = MathF.Max(a0, b0), hi = MathF.Min(a1, b1);
			return lo <= hi ? new() { new[] { lo, hi } } : new();
		}

		private List<float[]> SplitArc(float a0, float a1, float c0, float c1)
		{
			a0 = NormalizeAngle(a0); a1 = NormalizeAngle(a1);
			c0 = NormalizeAngle(c0); c1 = NormalizeAngle(c1);

			// A range that wraps past zero, such as 5.5 to 0.5, is split into [5.5, 2pi] and [0,
			// 0.5] so plain interval intersection can be applied.
			List<float[]> ToRanges(float a, float b)
			{
				if (a <= b) return new() { new[] { a, b } };
				return new() { new[] { a, MathF.PI * 2 }, new[] { 0, b } };
			}

			var a = ToRanges(a0, a1);
			var b = ToRanges(c0, c1);

			var c = new List<float[]>();
			foreach (var r1 in a)
			{
				foreach (var r0 in b)
				{
					var ip = IntersectRanges(r1[0], r1[1], r0[0], r0[1]);
					c.AddRange(ip);
				}
			}

			// Try to merge
			var d = new List<float[]>();
			var done = new bool[c.Count];
			for (int i = 0; i < c.Count; i++)
			{
				if (done[i]) continue;
				var r = c[i];
				var ra = NormalizeAngle(r[0]);
				var rb = NormalizeAngle(r[1]);
				// Zero-length ranges, including a range that ends exactly where another starts,
				// are discarded instead of producing an empty torus.
				if (ra == rb) done[i] = true; // Invalid range
				else
				{
					bool exit = false;
					for (int j = i + 1; j < c.Count; j++)
					{
						if (done[j]) continue;
						var o = c[j];
						var oa = NormalizeAngle(o[0]);
						var ob = NormalizeAngle(o[1]);
						// Ranges touching end to start are joined, which re-merges the pieces
						// created by splitting at 0 and 2pi.
						if (rb == oa)
						{
							// [i] | [j]
							rb = ob;
							done[j] = true;
							exit = true;
						}
						else if (ob == ra)
						{
							// [j] | [i]
							ra = oa;
							done[j] = true;
							exit = true;
						}
					}
					d.Add(new[] { ra, rb });
					done[i] = true;
				}
			}
			return d;
		}

		// Calculates arc ranges for circle/circle intersections while starting in clockwise rotation.
		// Ranges will be given from bigger to smaller angle, e.g. 350° -> 10°.
		// Returns true if intersection found.
		private bool CollideRings(Vector2 ctrA, float rA, Vector2 ctrB, float rB, out float a0, out float a1)
		{
			a1 = a0 = 0;

			Vector2 d = ctrB - ctrA;
			float dist = d.Length();
			// No intersection when the circles are apart, one lies inside the other, or they are
			// concentric; the last case would divide by zero in the cosine law.
			if (dist > rA + rB || dist < MathF.Abs(rA - rB) || dist == 0)
				return false;

			// Law of cosine triangle
			float phi = MathF.Acos((rA * rA + dist * dist - rB * rB) / (2 * rA * dist));
			float theta = MathF.Atan2(d.Y, d.X);
			a0 = NormalizeAngle(theta - phi);
			a1 = NormalizeAngle(theta + phi);
			// After normalizing, a0 and a1 may describe the long way round; when the span from a0
			// to a1 exceeds pi they are swapped so the pair always spans the shorter arc.
			if (((a1 - a0 + MathF.PI * 2) % (MathF.PI * 2)) > MathF.PI)
			{
				var t = a1; a1 = a0; a0 = t; // Fix order clockwise/counterclockwise
			}
			return true;
		}

		/// <summary>
		/// Compares the plunger ring with the base recession area and returns the sector where the collision state flips.
		/// </summary>
		private bool CollideRingWithT4ABaseRecession(Vector2 ctr, float r, out float a0, out float a1)
		{
			a0 = a1 = 0;
			if (!CollidesWithT4ABaseRecession(ctr, r))
				return false;

			bool CollidesAt(int deg)
			{
				float a = deg * MathF.PI / 180f;
				Vector2 q = ctr + new Vector2(MathF.Cos(a), MathF.Sin(a)) * r;
				return CollidesWithT4ABaseRecession(q);
			}

			// Find first deg collides
			bool initial = CollidesAt(0);
			int idxBeg = 1;
			// Only the first 90 degrees are scanned, one degree at a time, from both ends to find
			// where the collision state first and last differs from the state at 0 degrees.
			for (; idxBeg < 90; idxBeg++)
				if (CollidesAt(idxBeg) != initial)
					break;

			// Find last deg collides
			int idxEnd = 89;
			for (; idxEnd > 0; idxEnd--)
				if (CollidesAt(idxEnd) != initial)
					break;

			// Out of bounds
			if (idxBeg > idxEnd)
				return false;

			// Determine sector boundaries
			if (initial)
			{
				a0 = ToRad(idxBeg);
				a1 = ToRad(idxEnd);
			}
			else
			{
				a0 = ToRad(idxEnd + 1);
				a1 = ToRad(idxBeg - 1);
			}

			// Normalize
			a0 = NormalizeAngle(a0 + 2 * MathF.PI / 180.0f);
			a1 = NormalizeAngle(a1 - 2 * MathF.PI / 180.0f);
			return true;
		}

		private bool CollidesWithT4ABaseRecession(Vector2 q)
		{
			if (_T4AMuffleBaseRecessionsTriangles == null)
				return false;

			// Check if point is inside any recession triangle
			bool inside = false;
			foreach (var tri in _T4AMuffleBaseRecessionsTriangles)
			{
				// Sign test of the point against the triangle edges
				float d1 = Sign(q, tri[0], tri[1]);
				float d2 = Sign(q, tri[1], tri[2]);
				float d3 = Sign(q, tri[2], tri[0]);
				bool n1 = (d1 < 0) || (d2 < 0) || (d3 < 0);
				bool n2 = (d1 > 0) || (d2 > 0) || (d3 > 0);
				// A point is inside when all three edge signs agree (zero counts with either
				// side), so points on an edge are inside.
				inside = !(n1 && n2);
				if (inside)
					break;
			}

			// Collides = inside triangle
			return inside;
		}

		private bool CollidesWithT4ABaseRecession(Vector2 q, float r)
		{
			if (_T4AMuffleBaseRecessionsEdges == null)
				return false;

			foreach (var seg in _T4AMuffleBaseRecessionsEdges)
			{
				Vector2 a = seg[0];
				Vector2 b = seg[1];

				// Vector from a to b
				Vector2 ab = b - a;
				// Vector from a to original center
				Vector2 aq = q - a;

				float len2 = ab.LengthSquared();
				Vector2 closest;

				// Segments shorter than about 0.003 are treated as a point to avoid dividing by a
				// near-zero length.
				if (len2 > 1e-5f)
				{
					// Project aq onto ab, clamped to segment [0..1]
					float t = Vector2.Dot(aq, ab) / len2;
					t = Math.Clamp(t, 0f, 1f);
					closest = a + t * ab;
				}
				else
				{
					// Degenerate segment: just a point
					closest = a;
				}

				// Distance from original center to nearest point on segment
				float dist = (q - closest).Length();

				// If distance is less than the plunger radius, they intersect
				if (dist < r)
				{
					return true;
				}
			}

			// If none of the segments got hit, try out "at all costs" area (prevent corners)
			if (r < 15 / 10f && CollidesWithT4ABaseRecession(q))
				return false;

			return false; // none intersect
		}

		private static (Vector3 P, Vector3 Q) ComputeConnectorPoints(PrintStudioPlunger a, PrintStudioPlunger b)
		{
			var cutHeight = 0.5f;
			var pa = a.ConnectorPoint;
			var pb = b.ConnectorPoint;
			var d = (pb - pa).PatchedNormalize();
			// Both ends are moved inward along the connector so they start 0.5 below the plunger
			// surface minus 1; e.g. radius 10 moves each end 9.5 toward the other plunger.
			pa += d * (a.Radius.Value - 1 + cutHeight);
			pb -= d * (b.Radius.Value - 1 + cutHeight);
			return (pa, pb);
		}

		#region Serializable
		protected override void DisposeManaged()
		{
			_plungersWatcher.Dispose();
			_itemsWatcher.Dispose();
			_copier.Dispose();
			base.DisposeManaged();
		}

		public async Task DisposeAsync()
		{
			// Dispose plungers
			await Plungers.UIRemoveAllAsync((_, _, _) => true); // triggers everything after plungers

			// Dispose items
			await Items.UIRemoveAllAsync((_, _, _) => true);

			// Dispose connectors
			await SetConnectorsAsync(null);

			// Dispose platform
			await SetPlatformComponentsAsync(null);

			// Dispose structures
			await MeshHandle.SetAsync(0); // Reset
			MeshHandleMapEx.Set(null);
			MeshIndicesMapEx.Set(null);
			_indicesMeshMap = null;
			AvoidVerticesEx.Set(null);
			await UnitedMesh.SetAsync(null);
			await ReleaseRenewableResourcesAsync();
			await UnitedMeshBackup.SetAsync(null);
			await SummatedMeshBackup.SetAsync(null);
		}
		#endregion

		#region OnDisposing
		public AsyncEventHandler<object> OnDisposingAsync => AsyncEventHandler<object>.Empty;
		#endregion

		#region Gatekeepers
		private async Task SetConnectorsAsync(CorelessMeshRenderer[] newConnectors)
		{
			// Hold back on critical path
			CorelessMeshRenderer[] oldConnectors;
			using (_connectorLock.Lock())
			{
				// Replace no need if nothing changed
				if (_connectors.Count == (newConnectors?.Length ?? 0)
					&& _connectors.All(c => newConnectors.IndexOf(d => c == d) != -1))
				{
					oldConnectors = new CorelessMeshRenderer[0];
				}
				else
				{
					oldConnectors = _connectors.ToArray();

					// Replace
					_connectors.Clear();
					if (newConnectors != null)
						_connectors.AddRange(newConnectors);
				}
			}

			// Dispose outside critical path
			foreach (var r in oldConnectors)
				await r.DisposeAsync();

			// Refresh styles if nessessary
			bool visible = Parent.PlatformVisible(this) && ComponentsVisible();
			if (newConnectors != null)
			{
				foreach (var r in newConnectors)
					await r.RefreshToStyle(PrintStudioCore.GetBaseStyle(visible));
			}
		}

		/// <summary>
		/// Obtains existent or otherwise zeroed map.
		/// </summary>
		private CorelessMeshRenderer[] GetConnectors(int n)
		{
			// This is normally called in a sequencial manner, also not that critical,
			// so no need for HO acquisition
			using (_connectorLock.Lock())
			{
				// Returns a copy so callers can fill null slots without changing the locked list.
				if (_connectors != null && _connectors.Count == n)
					return _connectors.ToArray();
				return new CorelessMeshRenderer[n];
			}
		}
		#endregion

		#region Viewport state machine
		public bool ComponentsVisible()
		{
			var idx = SelectedPlungerIndex.Value;
			var plu = SelectedPlunger;
			// Components are shown only when no plunger is selected.
			return idx == -1 || plu == null;
		}

		public bool PlungerVisible(PrintStudioPlunger plu)
		{
			var idx = SelectedPlungerIndex.Value;
			var selPlu = SelectedPlunger;
			return idx == -1 || plu == selPlu;
		}

		public async Task RefreshToStyleAsync(bool visible)
		{
			// Platform mesh (show floor tiles) (do not show connectors here)
			var componentsVisible = ComponentsVisible();
			foreach (var r in SelectedPlatformComponents)
			{
				var codeStyle = GetStyle(visible, r);
				if (codeStyle != null)
				{
					codeStyle.OpacityFactor = 1;
					await r.RefreshToStyle(codeStyle);
				}
			}

			// Plungers (most of the time, do not show ring nor selected plunger)
			foreach (var s in Plungers)
			{
				await s.RefreshToStyleAsync(visible && PlungerVisible(s));
			}

			// Items (only while no plunger is selected)
			foreach (var pi in Items)
			{
				await pi.RefreshToStyleAsync(visible && SelectedPlungerIndex.Value == -1);
			}

			// Badge of overhang
			if (SupportStructuresOverhangGlyphs.Value is { } glyphs)
			{
				await glyphs.RefreshToStyle(new Style(!Parent.LatePlatformMerge.Value || Parent.HasUnitedMesh), true);
			}

			// Text of platform drawing number
			if (TextLabels.Value is { } r2)
			{
				var codeStyle = GetStyle(visible && !Parent.LatePlatformMerge.Value, r2);
				if (codeStyle != null)
				{
					codeStyle.OpacityFactor = 1;
					await r2.RefreshToStyle(codeStyle);
				}
			}

			// Ring(s) between plungers (indicating closed circle, visible in selected only)
			int ringIndex = 0, pluIndex = Parent.PlungerIdx.Value;
			foreach (var r in PlungerRings.Value)
			{
				// ringIndex starts at 1 to match the plunger index, since rings exist only from
				// the second plunger on.
				ringIndex++; // Rings are numbered from 1

				// Styled while the platform is not merged late
				var codeStyle = GetStyle(visible && !Parent.LatePlatformMerge.Value && (pluIndex == -1 || ringIndex == pluIndex), r);
				if (codeStyle != null)
				{
					codeStyle.OpacityFactor = 1;
					await r.RefreshToStyle(codeStyle);
				}
			}

			// United mesh and support structures (except wires)
			foreach (var r in UnitedMeshAndSupportStructures)
			{
				if (r.CurrentToolObject == eToolObject.WireMShtO) continue;
				if (r.CurrentToolObject == eToolObject.WireISO) continue;

				bool visible2 = visible && !Parent.LatePlatformMerge.Value;
				await r.RefreshToStyle(new Style(visible2), true);
			}

			// Bar connectors (not if multiple plungers)
			CorelessMeshRenderer[] connectors;
			using (await _connectorLock.LockAsync())
			{
				connectors = _connectors.ToArray();
			}
			// Connectors are hidden whenever a plunger is selected.
			var connectorStyle = PrintStudioCore.GetBaseStyle(visible & componentsVisible);
			foreach (var r in connectors)
			{
				await r.RefreshToStyle(connectorStyle, true);
			}
		}
		#endregion
	}
}
