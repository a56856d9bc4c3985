/*
 * Renders a rectangular slab for a plane read from a dental object, sizes it from an oriented
 * bounding box, and moves it to where the plane crosses that box. LoadObjectAsync fetches the
 * plane, CreatePlaneAsync rebuilds the geometry from the box extents, and CalculatePosition sets
 * World from the plane normal and a ray hit that must lie inside the box. Setting a new box runs
 * geometry and then positioning. Subclasses also read and change the plane, the box and the skip
 * flag.
 */
namespace Dental.VisLib.Renderer
{
	using System.Numerics;
	using System.Threading.Tasks;
	using Dental.VisLib.Core;
	using Dental.VisLibPP;
	using Dental.VisLibPP.Application3D;
	using Dental.VisLibPP.Core;
	using Dental.VisLibPP.DirectX;
	using Dental.VisLibPP.DirectX.Buffers;
	using Dental.VisLibPP.DirectX.Utils;
	using Dental.VisLibPP.Renderers;
	using Vortice.Mathematics;

	public class RectanglePlaneRenderer : DentalObjectRenderer
	{
		private readonly EOrientation _orientation;

		private QuickBoundingBox _currentOrientedBoundingBox;

		protected Plane _plane;
		protected QuickBoundingBox _planeBoundingBox;
		protected float DesiredHeight;
		protected bool SkipOneGeometryGeneration;

		public RectanglePlaneRenderer(
			eDentalObject handle,
			eDentalObject refHandle,
			D3DApp target,
			EOrientation orientation = EOrientation.Vertical)
			: base(handle, refHandle, target)
		{
			useSSAO = false;

			_plane = new Plane();
			BBExtents = Vector3.Zero;
			_orientation = orientation;

			// The default box spans ±200 on X and Y and ±100 on Z around the origin, so a plane
			// can be placed before any box is set.
			_currentOrientedBoundingBox = new QuickBoundingBox(
				new[]
					{
						new Vector3(200, 0, 0),
						new Vector3(-200, 0, 0),
						new Vector3(0, 200, 0),
						new Vector3(0, -200, 0),
						new Vector3(0, 0, 100),
						new Vector3(0, 0, -100)
					});
		}

		public Plane ExtPlane
		{
			get { return _plane; }
		}

		public Vector3 BBExtents { get; private set; }

		public QuickBoundingBox CurrentOrientedBoundingBox
		{
			get { return _currentOrientedBoundingBox; }
		}

		public async Task SetBBAsync(QuickBoundingBox value)
		{
			// Matching Min and Max mean the same box, so geometry and position are not rebuilt.
			if (value.Min == _currentOrientedBoundingBox.Min && value.Max == _currentOrientedBoundingBox.Max)
				return;
			_currentOrientedBoundingBox = value;
			await CreatePlaneAsync();
			CalculatePosition();
		}

		protected override void DoRenderPossiblyTransparentParts()
		{
			SetMatrixConversion();
			DrawBuffers();
		}

		public override async Task<string> LoadObjectAsync()
		{
			string msg = string.Empty;

			if (CurrentDentalObject.IsNull())
				return msg;

			// A null result keeps the previous plane.
			Plane? plane = await Tools.GetPlane(CurrentDentalObject);
			if (plane != null)
				_plane = plane.Value;

			return msg;
		}

		internal void SetPlane(Plane plane)
		{
			_plane = plane;
		}

		protected virtual void CalculatePosition()
		{
			Vector3 centerBoundingBox = CurrentOrientedBoundingBox.Center;
			Vector3 centerCircle;
			Vector3 normRay = Vector3.UnitY;

			// The ray starts one extent length behind the box center along the normal, so a plane
			// crossing the box on either side of the center lies ahead of the ray. If the hit
			// falls outside the box, World keeps its old value.
			if (IntersectsPlane(
				centerBoundingBox - _plane.Normal * CurrentOrientedBoundingBox.Extent.Length(),
				_plane.Normal,
				out _,
				out centerCircle))
				World = RendererBase.RotateFromTo(normRay, _plane.Normal)
						* Matrix4x4.CreateTranslation(centerCircle);
		}

		private bool CalculateCenterPlane(Vector3 centerBoundingBox, out Ray centerRay, out Vector3 centerCircle)
		{
			// May be no intersection up+down, project on right+left
			return IntersectsPlane(centerBoundingBox, Vector3.UnitY, out centerRay, out centerCircle)
					|| IntersectsPlane(centerBoundingBox, -Vector3.UnitY, out centerRay, out centerCircle)
					|| IntersectsPlane(centerBoundingBox, Vector3.UnitZ, out centerRay, out centerCircle)
					|| IntersectsPlane(centerBoundingBox, -Vector3.UnitZ, out centerRay, out centerCircle)
					|| IntersectsPlane(centerBoundingBox, Vector3.UnitX, out centerRay, out centerCircle)
					|| IntersectsPlane(centerBoundingBox, -Vector3.UnitX, out centerRay, out centerCircle);
		}

		protected virtual bool IntersectsPlane(Vector3 centerBoundingBox,
			Vector3 rayDir,
			out Ray centerRay,
			out Vector3 centerCircle)
		{
			centerRay = new Ray(centerBoundingBox, rayDir);
			// No intersection and a hit outside the current box both give false, so placement
			// stays limited to the box.
			if (!centerRay.Intersects(_plane, out centerCircle))
				return false;
			return _currentOrientedBoundingBox.Contains(centerCircle);
		}

		public virtual Task CreatePlaneAsync(float height = 0.2f)
		{
			DesiredHeight = height;
			GenerateGeometry();
			return Task.CompletedTask;
		}

		protected override void GenerateGeometry()
		{
			// The flag lets a subclass supply its own Vertices for exactly one call. It is cleared
			// here, so the next call builds the rectangle again.
			if (SkipOneGeometryGeneration == true)
				SkipOneGeometryGeneration = false;
			else
			{
				BBExtents = CurrentOrientedBoundingBox.Extent;
				float a = BBExtents.X * 2;
				// An extent of (200, 200, 100) gives a = 400 and b = 200 for Vertical, or b = 400
				// for Horizontal.
				float b = _orientation == EOrientation.Vertical ? BBExtents.Z * 2 : BBExtents.Y * 2;
				GeometricPrimitives.GeneratePlane(out Vertices, out Indices, a, b, DesiredHeight, Vortice.Mathematics.Colors.White);
			}
			var vertices = new System.Collections.Generic.List<Vector3>();
			foreach (Vertex v in Vertices)
			{
				vertices.Add(v.Position);
			}
			// The plane's own bounding box comes from the vertex positions of whichever geometry
			// was just built, either the rectangle or the subclass shape.
			this._planeBoundingBox = new QuickBoundingBox(vertices.ToArray());
			base.GenerateGeometry();
		}

		public override bool SupportSSAO(bool opaqueMode)
		{
			return ExtUseSSAO;
		}

		protected override bool ForbidFresnelTransparency => true;

		public enum EOrientation
		{
			Horizontal,
			Vertical
		}
	}
}
