/*
 * Renders one mesh part that can sit in a tree of such parts. Each part has a local translation,
 * two axis-angle rotations about a pivot, a global translation and a scale, and its setters call
 * RequestUpdate only when a value changes. GetLocalMatrix chains a part's transform with its
 * ancestors' and then appends the conversion into visualization space once. GetLocalMatrixInv
 * applies the inverse steps in reverse order, and the point helpers wrap both directions.
 * Triangles are built from Vertices and Indices once and then cached. ComputeProxyAsync loads a
 * height-map proxy from an installed package, or slices the mesh to make one and stores it there.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.FileFormats
{
	public class MultiPartRenderer : RendererBase
	{
		/// <summary>
		/// Three corner vertices of one face, as produced by EnumGeometry.
		/// </summary>
		public struct Triangle
		{
			public readonly Vertex A, B, C;

			public Triangle(Vertex a, Vertex b, Vertex c)
			{
				A = a;
				B = b;
				C = c;
			}
		}

		#region fields

		/// <summary>
		/// A rotation axis shorter than this is treated as absent, and the Rotation1/Rotation2
		/// setters replace it with the Y axis and a zero angle.
		/// </summary>
		public const float ZeroLength = 0.000001f;

		/// <summary>
		/// Filled by the first EnumGeometry call; later calls return this same array even if
		/// Vertices or Indices change afterwards.
		/// </summary>
		private Triangle[] _cache;
		public bool Activated;
		public string GeometryName;
		public string ID;
		/// <summary>
		/// X, Y and Z hold the rotation axis and W the angle in radians, as passed to
		/// Matrix4x4.CreateFromAxisAngle.
		/// </summary>
		private Vector4 _rotation1;
		private Vector4 _rotation2;
		private float _scale;
		private Vector3 _translateLocal;
		private Vector3 _translateGlobal;
		private Vector3 _pivotPoint;
		private HeightMap _heightMapProxy;

		#endregion
		#region constructors

		public MultiPartRenderer(D3DApp target) : base(target)
		{
			SetDefaultGeometry();
			Activated = true;
		}

		#endregion
		#region properties

		public MultiPartRenderer ExtParent
		{
			get => Parent as MultiPartRenderer;
			// Walks up from the proposed parent and throws if it reaches this part, so B.ExtParent
			// = A fails when A is already a child of B, and so does x.ExtParent = x.
			set
			{
				var anc = value;
				while (anc != null)
				{
					if (this == anc) throw new Exception("Cannot make cycles in the tree hierarchy of renderers!");
					anc = anc.ExtParent;
				}
				if (Parent == value) return;
				Parent = value;
				RequestUpdate();
			}
		}

		/// <summary>
		/// System.Numerics multiplies row vectors, so the base world is applied first, then
		/// CurrentMoveWorld, then the full local matrix, including the visualization conversion
		/// because both flags default to false.
		/// </summary>
		public override Matrix4x4 VisibleWorldWithoutPostEffects =>
			base.VisibleWorldWithoutPostEffects * CurrentMoveWorld * GetLocalMatrix();

		#endregion
		#region methods

		protected override void DoRenderPossiblyTransparentParts()
		{
			SetMatrixConversion(0f, true);
			// then draw
			DrawBuffers(null);
		}

		/// <summary>
		/// The point is encoded as a translation, so the translation row of the result is the
		/// converted point.
		/// </summary>
		public Vector3 PointInGlobal(Vector3 pt, bool inArticulatorSpace = true) => FromLocalToGlobal(pt, inArticulatorSpace).Translation;

		public Vector3 PointInLocal(Vector3 pt, bool inArticulatorSpace = true) => FromGlobalToLocal(pt, inArticulatorSpace).Translation;

		public Vector3 GlobalOrigin(bool inArticulatorSpace = true) => FromLocalToGlobal(Vector3.Zero, inArticulatorSpace).Translation;

		#region pt conversion utils

		/// <summary>
		/// The translation row starts as pt, goes through this part's transforms and the parent's
		/// chain, and is finally multiplied by _scale; the leading 1/_scale only touches the linear
		/// part. Example: pt (1,0,0), TranslateLocal (2,0,0), zero angles, no parent, scale 2 gives
		/// (3,0,0) and then (6,0,0).
		/// </summary>
		private Matrix4x4 FromLocalToGlobal(Vector3 pt, bool inArticulatorSpace = true)
		{
			var parent = ExtParent;
			var hasParent = parent != null;

			var m = Matrix4x4.Identity;

			// custom transforms - artiks space
			m *= Matrix4x4.CreateScale(1f / _scale);
			m *= Matrix4x4.CreateTranslation(pt);
			m *= Matrix4x4.CreateTranslation(TranslateLocal);
			// The block is skipped only when both angles are NaN; the default zero angles produce
			// identity rotations.
			if (!float.IsNaN(_rotation1.W) || !float.IsNaN(_rotation2.W))
			{
				m *= Matrix4x4.CreateTranslation(PivotPoint);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation1.X, _rotation1.Y, _rotation1.Z), _rotation1.W);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation2.X, _rotation2.Y, _rotation2.Z), _rotation2.W);
				m *= Matrix4x4.CreateTranslation(-PivotPoint);
			}
			m *= Matrix4x4.CreateTranslation(TranslateGlobal);

			if (hasParent)
				m *= parent.GetLocalMatrix(inArticulatorSpace);

			// to visualization space
			m *= Matrix4x4.CreateScale(_scale);

			return m;
		}

		/// <summary>
		/// Reverses FromLocalToGlobal: pt is divided by _scale, the parent's inverse is applied,
		/// then this part's steps are undone in reverse order with negated angles. With the earlier
		/// numbers, (6,0,0) becomes (3,0,0) and then (1,0,0).
		/// </summary>
		private Matrix4x4 FromGlobalToLocal(Vector3 pt, bool inArticulatorSpace = true)
		{
			var parent = ExtParent;
			var hasParent = parent != null;

			var m = Matrix4x4.Identity;

			// custom transforms - artiks space
			m *= Matrix4x4.CreateScale(_scale);
			m *= Matrix4x4.CreateTranslation(pt);
			m *= Matrix4x4.CreateScale(1f / _scale);

			if (hasParent)
				m *= parent.GetLocalMatrixInv(inArticulatorSpace);

			m *= Matrix4x4.CreateTranslation(-TranslateGlobal);
			if (!float.IsNaN(_rotation1.W) || !float.IsNaN(_rotation2.W))
			{
				m *= Matrix4x4.CreateTranslation(PivotPoint);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation2.X, _rotation2.Y, _rotation2.Z), -_rotation2.W);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation1.X, _rotation1.Y, _rotation1.Z), -_rotation1.W);
				m *= Matrix4x4.CreateTranslation(-PivotPoint);
			}
			m *= Matrix4x4.CreateTranslation(-TranslateLocal);

			return m;
		}

		/// <summary>
		/// The default rendering space is the visualization space which has an upper arch with X to the left, Y to the cheek and Z to the top.
		///
		/// In order to align rendering and the more neutral artikulator space (with Y forward) there is a transform of neg. -90 deg. rotation around Z (which makes Y upward) followed by a flipping (translate) of -Ysift.
		///
		/// Similarily the yokon path cuts mesh in an arch coordinate system with X pointing right, then one translates in Z and rotate -270 (or 90) around Y.
		/// </summary>
		/// <param name="inArticulatorSpace"></param>
		/// <param name="recursive"></param>
		/// <returns></returns>
		public Matrix4x4 GetLocalMatrix(bool inArticulatorSpace = false, bool recursive = false)
		{
			var parent = ExtParent;
			var hasParent = parent != null;

			var m = Matrix4x4.Identity;

			m *= Matrix4x4.CreateTranslation(TranslateLocal);
			if (!float.IsNaN(_rotation1.W) || !float.IsNaN(_rotation2.W))
			{
				m *= Matrix4x4.CreateTranslation(PivotPoint);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation1.X, _rotation1.Y, _rotation1.Z), _rotation1.W);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation2.X, _rotation2.Y, _rotation2.Z), _rotation2.W);
				m *= Matrix4x4.CreateTranslation(-PivotPoint);
			}
			m *= Matrix4x4.CreateTranslation(TranslateGlobal);

			// Ancestors are called with recursive true, so only the outermost call appends the
			// visualization conversion.
			if (hasParent)
				m *= parent.GetLocalMatrix(inArticulatorSpace, true);

			// In visualization space the chained result is scaled, rotated 270 degrees about Z and
			// shifted by the OKETConfig offsets, in that order.
			if (!inArticulatorSpace && !recursive)
			{
				m *= Matrix4x4.CreateScale(_scale);
				m *= Matrix4x4.CreateRotationZ(270f.Deg2Rad());
				m *= Matrix4x4.CreateTranslation(new Vector3(-OKETConfig.YShift, 0, OKETConfig.ZShift));
			}

			return m;
		}

		public Matrix4x4 GetLocalMatrixInv(bool inArticulatorSpace = false, bool recursive = false)
		{
			var parent = ExtParent;
			var hasParent = parent != null;

			var m = Matrix4x4.Identity;

			// The inverse undoes the visualization conversion first, then the ancestors, then this
			// part, which is the mirror of GetLocalMatrix's order.
			if (!inArticulatorSpace && !recursive)
			{
				m *= Matrix4x4.CreateTranslation(new Vector3(OKETConfig.YShift, 0, -OKETConfig.ZShift));
				m *= Matrix4x4.CreateRotationZ((-270f).Deg2Rad());
				m *= Matrix4x4.CreateScale(1f / _scale);
			}

			if (hasParent)
				m *= parent.GetLocalMatrixInv(inArticulatorSpace, true);

			m *= Matrix4x4.CreateTranslation(-TranslateGlobal);
			if (!float.IsNaN(_rotation1.W) || !float.IsNaN(_rotation2.W))
			{
				m *= Matrix4x4.CreateTranslation(PivotPoint);
				// Rotation2 is undone before Rotation1 because the forward matrix applies
				// Rotation1 first.
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation2.X, _rotation2.Y, _rotation2.Z), -_rotation2.W);
				m *= Matrix4x4.CreateFromAxisAngle(new Vector3(_rotation1.X, _rotation1.Y, _rotation1.Z), -_rotation1.W);
				m *= Matrix4x4.CreateTranslation(-PivotPoint);
			}
			m *= Matrix4x4.CreateTranslation(-TranslateLocal);

			return m;
		}

		#endregion

		public Triangle[] EnumGeometry()
		{
			if (_cache != null) return _cache;
			// Without indices, Vertices are read as consecutive triples; for example, 6 vertices
			// give 2 triangles.
			if (Indices == null || Indices.Length == 0)
			{
				var result = new Triangle[Vertices.Length / 3];
				for (var i = 0; i < Vertices.Length; i += 3)
				{
					var a = Vertices[i + 0];
					var b = Vertices[i + 1];
					var c = Vertices[i + 2];
					result[i / 3] = new Triangle(a, b, c);
				}
				return _cache = result;
			}
			else
			{
				// With indices, each group of three indices selects one face's corners from
				// Vertices.
				var result = new Triangle[Indices.Length / 3];
				for (var i = 0; i < Indices.Length; i += 3)
				{
					var a = Vertices[Indices[i + 0]];
					var b = Vertices[Indices[i + 1]];
					var c = Vertices[Indices[i + 2]];
					result[i / 3] = new Triangle(a, b, c);
				}
				return _cache = result;
			}
		}

		#endregion
		#region transforms

		public Vector3 PivotPoint
		{
			get => _pivotPoint;
			set
			{
				if (_pivotPoint == value) return;
				_pivotPoint = value;
				RequestUpdate();
			}
		}

		public Vector4 Rotation1
		{
			get => _rotation1;
			set
			{
				// A near-zero axis becomes (0,1,0,0), a zero angle about Y that the matrix
				// builders turn into an identity rotation.
				if (new Vector3(value.X, value.Y, value.Z).Length() < ZeroLength)
					value = new Vector4(0, 1, 0, 0);
				// The comparison follows the substitution, so assigning another degenerate axis
				// leaves the stored value unchanged and requests no update.
				if (_rotation1 == value) return;
				_rotation1 = value;
				RequestUpdate();
			}
		}

		public Vector4 Rotation2
		{
			get => _rotation2;
			set
			{
				if (new Vector3(value.X, value.Y, value.Z).Length() < ZeroLength)
					value = new Vector4(0, 1, 0, 0);
				if (_rotation2 == value) return;
				_rotation2 = value;
				RequestUpdate();
			}
		}

		public Vector3 TranslateLocal
		{
			get => _translateLocal;
			set
			{
				if (_translateLocal == value) return;
				_translateLocal = value;
				RequestUpdate();
			}
		}

		public Vector3 TranslateGlobal
		{
			get => _translateGlobal;
			set
			{
				if (_translateGlobal == value) return;
				_translateGlobal = value;
				RequestUpdate();
			}
		}

		public float Scale
		{
			get => _scale;
			set
			{
				if (_scale == value) return;
				_scale = value;
				RequestUpdate();
			}
		}

		#endregion

		/// <summary>
		/// Writes the fields directly, bypassing the setters' checks, and then requests a single
		/// update; the constructor calls it before setting Activated.
		/// </summary>
		public void SetDefaultGeometry()
		{
			// in case it is not valid
			_translateLocal = Vector3.Zero;
			_translateGlobal = Vector3.Zero;
			_pivotPoint = Vector3.Zero;
			_rotation1 = new Vector4(0, 1, 0, 0);
			_rotation2 = new Vector4(0, 1, 0, 0);
			_scale = 1f;
			RequestUpdate();
		}

		public override string ToString() => GeometryName + ":" + ID;

		public async Task ComputeProxyAsync(decimal radiusInMM, QuickBoundingBox bbInMM, string proxyPackage, string proxyFile)
		{
			// Once a proxy exists, later calls return at once and ignore their arguments.
			if (_heightMapProxy == null)
			{
				var ipf = await OptionalPackages.GetInstalledLocationAsync(proxyPackage);
				var relPath = DataStorage.MakeFolderPath(ipf.Path);
				// Removes the package folder prefix from proxyFile, so the lookup and any later
				// write use a path relative to the package.
				proxyFile = proxyFile.Replace(relPath, string.Empty, StringComparison.InvariantCultureIgnoreCase);
				var jsonFile = await ipf.TryGetFileAsync(proxyFile);
				if (jsonFile != null) _heightMapProxy = await HeightMap.ReadAsync(jsonFile);
				if (_heightMapProxy == null)
				{
					// If no stored proxy could be read, the mesh is sliced inside the millimetre
					// bounding box on a 100 by 100 by 50 grid, keeping only the height map.
					var request = new SlicingRequest(bbInMM, new(100, 100, 50))
					{
						StoreVolume = false,
						StoreHeightMap = true,
						LockZ = true,
						DoNotTranslate = true,
						StoreTriangles = false
					};
					// The morphology kernel with the given radius is applied after filling.
					request.MorphologyKernelsAfterFilling.Add(new MorphologyKernel(radiusInMM));
					request.Vertices = Vertices.Select(v => v.Position).ToArray();
					request.Indices = Indices;
					var result = Target.Slice(request);
					_heightMapProxy = result.ZM;
					// The result is written back to the package only when slicing produced a
					// height map, so the next call can read it from the file instead of slicing
					// again.
					if (_heightMapProxy != null)
					{
						var jsonFile2 = await ipf.CreateFileAsync(proxyFile);
						await _heightMapProxy.WriteAsync(jsonFile2);
					}
				}
			}
		}

		/// <summary>
		/// Null until ComputeProxyAsync has loaded or computed a proxy.
		/// </summary>
		public HeightMap HeightMapProxy => _heightMapProxy;
	}
}
