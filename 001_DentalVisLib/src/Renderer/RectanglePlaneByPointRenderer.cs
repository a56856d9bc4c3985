/*
 * Draws a thin cylinder marker where a line through a chosen center point meets the loaded plane,
 * inside the oriented bounding box. Changing the center, or reloading when ShouldUpdate allows,
 * first rebuilds the cylinder geometry and then recomputes World.
 */
namespace Dental.VisLib.Renderer
{
	using System.Numerics;
	using System.Threading.Tasks;
	using Dental.VisLibPP;
	using Dental.VisLibPP.Application3D;
	using Dental.VisLibPP.Core;
	using Dental.VisLibPP.DirectX.Utils;
	using Dental.VisLibPP.Renderers;
	using Vortice.Mathematics;

	public class RectanglePlaneByPointRenderer : RectanglePlaneRenderer
	{
		private Vector3 _planeCenter;

		public RectanglePlaneByPointRenderer(
			eDentalObject handle,
			eDentalObject refHandle,
			D3DApp target)
			: base(handle, refHandle, target, EOrientation.Vertical)
		{ }

		public Vector3 PlaneCenter
		{
			get { return _planeCenter; }
		}

		public async Task SetPlaneCenterAsync(Vector3 value)
		{
			_planeCenter = value;

			await CreatePlaneAsync();
			CalculatePosition();
		}

		public override async Task<string> LoadObjectAsync()
		{
			if (!ShouldUpdate())
				return string.Empty;

			// only base rectangle. here we need plane creation
			string msgError = await base.LoadObjectAsync();

			await CreatePlaneAsync();
			CalculatePosition();

			return msgError;
		}

		protected override void GenerateGeometry()
		{
			// The cylinder fills Vertices and Indices first. The flag makes the base skip its one
			// rectangle generation, so the base only computes the bounding box from this cylinder.
			GeometricPrimitives.GenerateCylinder(out Vertices, out Indices, 0.1f, 20, Vortice.Mathematics.Colors.White);
			SkipOneGeometryGeneration = true;
			base.GenerateGeometry();
		}

		protected override void CalculatePosition()
		{
			Vector3 centerCircle = PlaneCenter;
			Vector3 correctCircle;
			Vector3 normRay = Vector3.UnitY;

			Ray centerRay;
			bool found = false;

			Vector3 scaleVector = _plane.Normal;
			// The center point may lie on either side of the plane, so the ray follows the normal
			// first and then its reverse. A hit outside the bounding box counts as a miss, and if
			// both directions miss, World keeps its old value.
			if (!IntersectsPlane(centerCircle, scaleVector, out centerRay, out correctCircle))
			{
				scaleVector = -_plane.Normal;
				if (IntersectsPlane(centerCircle, scaleVector, out centerRay, out correctCircle))
					found = true;
			}
			else
			{
				found = true;
			}
			if (found)
				World = RendererBase.RotateFromTo(normRay, _plane.Normal)
						* Matrix4x4.CreateTranslation(correctCircle);
		}

		public async Task GrabSphereChangedAsync(Vector3 projection)
		{
			await LoadObjectAsync();
		}
	}
}
