/*
 * Collects the settings for slicing meshes into a voxel volume and holds its results: resolution,
 * voxel size in micrometres, anti-aliasing factors (AA), slabs, layers, renderers and their GPU
 * buffers. The caller must call Finalize before any voxel accessor, because they all read Results.
 * Volume is a bit-packed grid of 32 voxels per uint. Voxel coordinates are split by
 * D3DApp.ComputeMask and ComputeZ into a bit mask and a word layer. StorePlane turns slices into
 * output planes, merging them by maximum within a layer, and queues PNG encoding;
 * WaitUntilConvertedAsync then gathers the planes in slice order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vortice.Mathematics;
using Dental.Utils.Graphics;
using Dental.Utils.Core.Async;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;

namespace Dental.VisLibPP.Application3D{
public class SlicingRequest
{
	/// <summary>
	/// A named range of input slices whose thickness ZInUM can span several input steps. NumberS
	/// and NumberE record the lowest and highest output plane numbers written for it.
	/// </summary>
	public class SlicingLayer
	{
		public readonly int StartSlice;
		public readonly int EndSlice;
		public readonly string Name;
		public readonly decimal ZInUM;
		private int? _numberS;
		private int? _numberE;
		public int? NumberS
		{
			get
			{
				return _numberS;
			}
		}
		public int? NumberE
		{
			get
			{
				return _numberE;
			}
		}
		public SlicingLayer(int startSlice, int endSlice, decimal zInUM, string name)
		{
			this.StartSlice = startSlice;
			this.EndSlice = endSlice;
			this.ZInUM = zInUM;
			this.Name = name;
		}
		/// <summary>
		/// Converts a Z range into slice indices using a slice pitch of stepZ*1e-3; the end is
		/// exclusive, hence the -1. For example, stepZ 50 gives a pitch of 0.05, and startZ 1.0
		/// with endZ 2.0 gives slices 20 to 39.
		/// </summary>
		public static SlicingLayer Generate(decimal startZ, decimal endZ, decimal zInUM, decimal stepZ, string name)
		{
			var px = stepZ*1.0e-3m;
			int s = (int)(startZ/px);
			int e = (int)(endZ/px) - 1;
			return new SlicingLayer(s, e, zInUM, name);
		}
		/// <summary>
		/// Widens the recorded range to include slice; the first call sets both ends.
		/// </summary>
		public void TakeSlice(int slice)
		{
			_numberS = _numberS.HasValue ? Math.Min(_numberS.Value, slice) : slice;
			_numberE = _numberE.HasValue ? Math.Max(_numberE.Value, slice) : slice;
		}
	}
	public readonly bool NoFloodFill;
	public readonly Int3 AA;
	public readonly Int3 RequestedResolution;
	public readonly Decimal3? RequestedHalfD;
	public readonly int OriginalS;
	public readonly int Slabs;
	public readonly Decimal3 VoxelInUMs;
	public readonly QuickBoundingBox? Clamp;
	public readonly List<MorphologyKernel> MorphologyKernelsAfterFilling = new List<MorphologyKernel>();
	public readonly List<MorphologyKernel> MorphologyKernelsBeforeFilling = new List<MorphologyKernel>();
	public readonly SlicingRequest.SlicingLayer FastLayer;
	private readonly List<SlicingRequest.SlicingLayer> _layers = new List<SlicingRequest.SlicingLayer>();
	/// <summary>
	/// Adds two voxels on each side of every axis, matching the offset of 2 used by HasCell and the
	/// -4 in Result.
	/// </summary>
	public Int3 RequestedResolutionWithMargin
	{
		get
		{
			return new Int3(this.RequestedResolution.X+4, this.RequestedResolution.Y+4, this.RequestedResolution.Z+4);
		}
	}
	/// <summary>
	/// Voxel size of the supersampled grid. For example, voxel 100 µm on every axis with AA 2 and
	/// Slabs 2 gives 50, 50 and 25.
	/// </summary>
	public Decimal3 AAVoxelInUMs
	{
		get
		{
			return new Decimal3(VoxelInUMs.X / AA.X, VoxelInUMs.Y / AA.Y, VoxelInUMs.Z / Slabs / AA.Z);
		}
	}
	public bool StoreVolume = true;
	public bool ComputeVolume;
	public bool StorePlanes;
	public readonly List<Vector3> Triangles = new List<Vector3>();
	public bool Snap;
	public int? Voxels;
	public uint[] Volume;
	public readonly int EncodedAspectRatio;
	public readonly float AspectRatio;
	public readonly bool MirrorAlongShortestAxis;
	public bool DoNotResolve;
	private bool _unslab;
	public bool DoNotTranslate;
	public bool LockZ;
	public List<Tuple<Vector2, int, int, float, float>> Thickenings;
	public bool StoreHeightMap;
	public bool StoreTriangles;
	public HeightMap ZP;
	public HeightMap ZM;
	public SoftwareImage1 NegativeImprint;
	public static readonly Matrix4x4 MirrorShift = 
		Matrix4x4.Identity with{M22 = -1};
	public Matrix4x4 PreRotation = Matrix4x4.Identity;
	public SlicingRequest(Int3 requestedResolution, int originalS, Decimal3 voxelInUMs, decimal aspectRatio, Decimal3? requestedHalfD = null, Int3? aa = null, int slabs = 1, List<SlicingRequest.SlicingLayer> layers = null, SlicingRequest.SlicingLayer fastLayer = null, bool noFloodFill = false, bool mirrorAlongShortestAxis = false)
	{
		this.RequestedResolution = requestedResolution;
		this.RequestedHalfD = requestedHalfD;
		AA = aa ?? Int3.One;
		Slabs = slabs;
		OriginalS = originalS;
		VoxelInUMs = voxelInUMs;
		FastLayer = fastLayer;
		if(layers!=default) _layers.AddRange(layers);
		Clamp = default;
		NoFloodFill = noFloodFill;
		AspectRatio = (float)aspectRatio;
		// Stores the raw bits of the reciprocal as an int, so aspect ratio 2 is encoded as the bit
		// pattern of 0.5f.
		EncodedAspectRatio = BitConverter.SingleToInt32Bits(1.0f/AspectRatio);
		MirrorAlongShortestAxis = mirrorAlongShortestAxis;
		_png = new Processor<int, SoftwareImage1, SoftwareImagePNG>(ProcessPNG);
	}
	public decimal DesiredStepZ
	{
		get
		{
			return VoxelInUMs.Z / Slabs;
		}
	}
	/// <summary>
	/// Derives the resolution from the clamp box. For example, a 10 mm side with 50 µm voxels gives
	/// round(10*1000/50) = 200 voxels and a half extent of 5.
	/// </summary>
	public SlicingRequest(QuickBoundingBox clampInMMs, Decimal3 voxelInUMs, List<SlicingRequest.SlicingLayer> layers = null, SlicingRequest.SlicingLayer fastLayer = null, bool noFloodFill = false)
	{
		var X = (Decimal3)clampInMMs.Size; 
		var r = new Int3((int)Math.Round(X.X*1000.0m/voxelInUMs.X), (int)Math.Round(X.Y*1000.0m/voxelInUMs.Y), (int)Math.Round(X.Z*1000.0m/voxelInUMs.Z));
		RequestedResolution = r;
		RequestedHalfD = new Decimal3(X.X / 2.0m, X.Y / 2.0m, X.Z / 2.0m);
		AA = Int3.One;
		Slabs = 1;
		OriginalS = r.Z;
		VoxelInUMs = voxelInUMs;
		FastLayer = fastLayer;
		if(layers!=default) _layers.AddRange(layers);
		Clamp = clampInMMs;
		NoFloodFill = noFloodFill;
		_png = new Processor<int, SoftwareImage1, SoftwareImagePNG>(ProcessPNG);
	}
	/// <summary>
	/// Volume per voxel is the product of Dimensions times 8, divided by the requested voxel count;
	/// multiplying by Voxels gives null while Voxels is unset.
	/// </summary>
	public float? GetApproximateVolume()
	{
		var D3 = this.RequestedResolution.X * this.RequestedResolution.Y * this.RequestedResolution.Z;
		var voxelSize = Results.Dimensions.X * Results.Dimensions.Y * Results.Dimensions.Z * 8 / D3;
		var resultVoxels = (float?)this.Voxels;
		return resultVoxels*voxelSize;
	}
	
	public SoftwareImage1 InitPlane1(bool empty = true)
	{
		return new SoftwareImage1(null, RequestedResolution.X / AA.X, RequestedResolution.Y / AA.Y, empty);
	}
	public SoftwareImage4 InitPlane4(bool empty = true)
	{
		return new SoftwareImage4(null, RequestedResolution.X / AA.X, RequestedResolution.Y / AA.Y, empty);
	}	
	/// <summary>
	/// Reads one bit of the full-resolution grid at index x + Dx*(y + Dy*word layer). Unlike
	/// AdvanceVoxel, it does no bounds check.
	/// </summary>
	public unsafe bool GetVoxel(Int3 p)
	{
		var Dx = Results.EntireD.X;
		var Dy = Results.EntireD.Y;
		var mask = D3DApp.ComputeMask(p.Z);
		var z = D3DApp.ComputeZ(p.Z);
		var idx = p.X + Dx*(p.Y + Dy*z);
		fixed (uint* pb = Volume)
		{
			return (pb[idx] & mask) != 0;
		}
	}
	public unsafe void SetVoxel(Int3 p, bool value = true)
	{
		var Dx = Results.EntireD.X;
		var Dy = Results.EntireD.Y;
		var mask = D3DApp.ComputeMask(p.Z);
		var z = D3DApp.ComputeZ(p.Z);
		var idx = p.X + Dx*(p.Y + Dy*z);
		fixed (uint* pb = Volume)
		{
			if(value) pb[idx] |= mask;
			else pb[idx] &= ~mask;
		}
	}
	/// <summary>
	/// Returns true only when the bit actually changes, so a caller can use it as a visit-once
	/// test. Out-of-range points return false and leave the volume unchanged.
	/// </summary>
	public unsafe bool AdvanceVoxel(Int3 p, bool value = true)
	{
		// Rejects negative coordinates as well as those beyond the volume.
		if(p.X<0 || p.Y<0 || p.Z<0) return false;
		var Dx = Results.EntireD.X;
		var Dy = Results.EntireD.Y;
		var Dz = Results.EntireD.Z;
		if(p.X>=Dx || p.Y>=Dy || p.Z>=Dz) return false;
		var mask = D3DApp.ComputeMask(p.Z);
		var z = D3DApp.ComputeZ(p.Z);
		var idx = p.X + Dx*(p.Y + Dy*z);
		fixed (uint* pb = Volume)
		{
			if(((pb[idx] & mask) != 0) == value) return false;
			if(value) pb[idx] |= mask;
			else pb[idx] &= ~mask;
			return true;
		}
	}
	/// <summary>
	/// Counts bits word by word; for value false each word contributes 32 minus its set bits, so
	/// unused padding bits are counted too.
	/// </summary>
	public long CountVoxels(bool value = true)
	{
		return Volume.Select(MemoryUtils.CountBits).Aggregate(0L, (current,bits) => current + (value ? bits : 32 - bits));
	}
	/// <summary>
	/// Counts reduced cells that contain at least one set voxel.
	/// </summary>
	public long CountVoxelsAA(bool value = true)
	{
		long r = 0;
		for (var Z = 0; Z < Results.DataSizes.Z; Z++)
		{
			for (var Y = 0; Y < Results.DataSizes.Y; Y++)
			{
				for (int X = 0; X < Results.DataSizes.X; X++)
				{
					if(!HasCell(X, Y, Z)) continue;
					r++;
				}
			}
		}
		return r;
	}
	/// <summary>
	/// A reduced cell is AA.X by AA.Y by AA.Z voxels. Y is read in reverse (DataSizes.Y-1-y), and
	/// indexing uses ReducedD rather than EntireD. The scan stops at the first set voxel.
	/// </summary>
	private unsafe bool HasCell(int x, int y, int z)
	{
		//oblast je rozsirena o 2 voxely; offset~2
		int offset = 2;
		if (x < 0 || y < 0 || z < 0) return false;
		var (X, Y, Z) = (AA.X, AA.Y, AA.Z);
		var (Dx, Dy) = (Results.ReducedD.X, Results.ReducedD.Y);
		if (x >= Results.DataSizes.X || y >= Results.DataSizes.Y || z >= Results.DataSizes.Z) return false;
		fixed (uint* pb = Volume)
		{
			for (int dz = 0; dz < Z; dz++)
			{
				var absZ = z*Z + dz + offset;
				var mask = D3DApp.ComputeMask(absZ);
				var idxz = Dx*Dy*D3DApp.ComputeZ(absZ);
				for (int dy = 0; dy < Y; dy++)
				{
					var absY = (Results.DataSizes.Y-1-y)*Y + dy + offset;
					var idxy = idxz + Dx *absY;
					for (int dx = 0; dx < X; dx++)
					{
						var absX = x*X + dx + offset;
						if((pb[idxy + absX] & mask)!=0) return true;
					}
				}
			}			
			return false;
		}
	}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	private IEnumerable<bool> EnumCell(int x, int y, int z)
	{
		//oblast je rozsirena o 2 voxely; offset~2
		int offset = 2;
		if (x < 0 || y < 0 || z < 0) yield break;
		var (X, Y, Z) = (AA.X, AA.Y, AA.Z);
		var (Dx, Dy) = (Results.ReducedD.X, Results.ReducedD.Y);
		if (x >= Results.DataSizes.X || y >= Results.DataSizes.Y || z >= Results.DataSizes.Z) yield break;
		{
			for (int dz = 0; dz < Z; dz++)
			{
				var absZ = z*Z + dz + offset;
				var mask = D3DApp.ComputeMask(absZ);
				var idxz = Dx*Dy*D3DApp.ComputeZ(absZ);
				for (int dy = 0; dy < Y; dy++)
				{
					var absY = (Results.DataSizes.Y-1-y)*Y + dy + offset;
					var idxy = idxz + Dx *absY;
					for (int dx = 0; dx < X; dx++)
					{
						var absX = x*X + dx + offset;
						yield return (Volume[idxy + absX] & mask)!=0;
					}
				}
			}			
		}
	}
	[Obsolete("This method has very low performance, use only for debugging", true)]
	public unsafe SoftwareImage4 LockPlane(int z, SoftwareImage4 r)
	{
		if (z < 0 || z >= Results.DataSizes.Z) return default;
		var (width, height) = (Results.DataSizes.X, Results.DataSizes.Y);
		var data = r?.Data ?? new byte[width * height * 4];
		bool empty = true;
		fixed (byte* pb = data)
		{
			int i = 0;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int enabled = 0, count = 0;
					foreach(var r1 in EnumCell(x, y, z))
					{
						count++;
						if(r1)
							enabled++;
					}

					if(count == 0)
					{
						enabled = 0;
						count = 0;
					}
					var val = (byte)(enabled*255.0f/count);
					if(val!=0) empty = false;
					pb[i++] = val;
					pb[i++] = val;
					pb[i++] = val;
					pb[i++] = 255;
				}
			}
		}
		return new SoftwareImage4(data, width, height, empty);
	}
	[Obsolete("This method has very low performance, use only for debugging", true)]
	public bool HasPlane(int z)
	{
		if (z < 0 || z >= Results.DataSizes.Z) return false;
		var (width, height) = (Results.DataSizes.X, Results.DataSizes.Y);
		{
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if(EnumCell(x, y, z).Any(p=>p)) return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Must run before the voxel accessors, LockPlane, GetApproximateVolume and
	/// GetTransformation2Resolved, since all of them read Results. The resolution honours Unslab.
	/// </summary>
	public void Finalize(Matrix4x4 t, Matrix4x4 rs, Vector3 dimensions, Int3 reducedD) {
		Results = new Result(GetRequestedResolution(), t, rs, dimensions, reducedD, AA);
	}
	/// <summary>
	/// Applies the current Scaling3 once at assignment. Later changes to Scaling3 rescale Vertices
	/// through its setter. Without indices the vertices are taken as 0..n-1.
	/// </summary>
	public RendererBase Renderer
	{
		set
		{
			var scaling = Scaling3;
			var m = Matrix4x4.CreateScale(scaling);
			Vertices = scaling!=Vector3.One 
				? value?.ExtVertices.Select(p=>Vector3.Transform(p.Position, m)).ToArray() 
				: value?.ExtVertices.Select(p => p.Position).ToArray();
			Vertices = Vertices ?? Array.Empty<Vector3>();
			Indices = value?.ExtIndices ?? Enumerable.Range(0, Vertices.Length).ToArray();
		}
	}
	public Vector3[] Vertices = Array.Empty<Vector3>();
	public int[] Indices = Array.Empty<int>();
	private Vector3 _scaling3 = Vector3.One;
	public Vector3 Scaling3
	{
		get => _scaling3;
		// Rescales existing vertices by the ratio of new to old scaling. For example, going from 1
		// to 2 doubles them, and going back halves them. An unchanged value is ignored.
		set
		{
			var ratio = value/_scaling3;
			if (ratio == System.Numerics.Vector3.One)
				return;
			_scaling3 = value;
			Vertices = Vertices.Select(p => new System.Numerics.Vector3(p.X*ratio.X, p.Y*ratio.Y, p.Z*ratio.Z)).ToArray();
		}
	}
	public bool Unslab
	{
		get => _unslab;
		// Unslabbing is meaningless with a single slab, so the flag is forced false then.
		set
		{
			if (Slabs == 1) value = false;
			_unslab = value;
		}
		
	}
	public int GetSlabs()
	{
		return _unslab ? Slabs : 1;
	}
	/// <summary>
	/// With Unslab, the Z resolution reverts to OriginalS.
	/// </summary>
	public Int3 GetRequestedResolution()
	{
		return _unslab ? new Int3(RequestedResolution.X, RequestedResolution.Y, OriginalS) : RequestedResolution;
	}
	public readonly List<IInstancedRenderer> Instances = new List<IInstancedRenderer>();
	public readonly List<RendererBase> AdditionalRenderers = new List<RendererBase>();

	public readonly List<INegativeVolume> NegativeVolumes = new List<INegativeVolume>();
	private readonly Dictionary<IInstancedRenderer, DX_Buffer_Vertex<SlicingVertex>> _vertexBuffers0 = new ();
	private readonly Dictionary<IInstancedRenderer, DX_Buffer_Vertex<TransformedVertex>> _instanceBuffers0 = new ();
	private readonly Dictionary<IInstancedRenderer, DX_Buffer_Index> _indexBuffers0 = new ();
	private readonly Dictionary<RendererBase, DX_Buffer_Vertex<SlicingVertex>> _vertexBuffers1 = new ();
	private readonly Dictionary<RendererBase, DX_Buffer_Index> _indexBuffers1 = new ();

	/// <summary>
	/// Buffers are created once per renderer, using the Scaling3 current at that call, and cached.
	/// A later scaling change has no effect on them until DeleteBuffers clears the cache.
	/// </summary>
	public Tuple<DX_Buffer_Vertex<SlicingVertex>, DX_Buffer_Index, DX_Buffer_Vertex<TransformedVertex>> GetBuffers(IInstancedRenderer r, DX_Context ctx)
	{
		if (_vertexBuffers0.ContainsKey(r))
		{
			return new(_vertexBuffers0[r], _indexBuffers0[r], _instanceBuffers0[r]);
		}
		var scaling = Scaling3;
		var m = Matrix4x4.CreateScale(scaling);
		var (v, i, m0) = r.GetSlicingGeometry();
		var vb = new DX_Buffer_Vertex<SlicingVertex>(ctx, v);
		var ib = new DX_Buffer_Index(ctx, i);
		var ib2 = new DX_Buffer_Vertex<TransformedVertex>(ctx,
			scaling!=Vector3.One? m0.Select(p=>p.Transform(ref m)).ToArray()
			:m0);
		_vertexBuffers0.Add(r, vb);
		_indexBuffers0.Add(r, ib);
		_instanceBuffers0.Add(r, ib2);
		return new(vb, ib, ib2);
	}
	public Tuple<DX_Buffer_Vertex<SlicingVertex>, DX_Buffer_Index> GetBuffers(RendererBase r, DX_Context ctx)
	{
		if (_vertexBuffers1.ContainsKey(r))
		{
			return new(_vertexBuffers1[r], _indexBuffers1[r]);
		}
		var scaling = Scaling3;
		var m = Matrix4x4.CreateScale(scaling);
		var vb = new DX_Buffer_Vertex<SlicingVertex>(ctx,
			((scaling!=Vector3.One? r.ExtVertices.Select(p=>Vector3.Transform(p.Position, m)).ToArray()
				:r.ExtVertices.Select(p=>p.Position).ToArray())
				.Select(v=>new SlicingVertex(v))).ToArray());
		var ib = new DX_Buffer_Index(ctx, r.ExtIndices);
		_vertexBuffers1.Add(r, vb);
		_indexBuffers1.Add(r, ib);
		return new(vb, ib);
	}
	/// <summary>
	/// Disposes and forgets every cached buffer, so the next GetBuffers call rebuilds them.
	/// </summary>
	public void DeleteBuffers()
	{
		foreach (var (key, value) in _vertexBuffers0)
		{
			value.Dispose();
		}
		_vertexBuffers0.Clear();
		foreach (var (key, value) in _instanceBuffers0)
		{
			value.Dispose();
		}
		_instanceBuffers0.Clear();
		foreach (var (key, value) in _indexBuffers0)
		{
			value.Dispose();
		}
		_indexBuffers0.Clear();
		foreach (var (key, value) in _vertexBuffers1)
		{
			value.Dispose();
		}
		_vertexBuffers1.Clear();
		foreach (var (key, value) in _indexBuffers1)
		{
			value.Dispose();
		}
		_indexBuffers1.Clear();		
	}
	
	/// <summary>
	/// Must be called before StorePlane, which uses _o, _black and _gray. Only planes that are
	/// still null are allocated, so repeated calls keep the existing ones.
	/// </summary>
	public void PrepareForStoringPlanes()
	{
		_o 		= _o 	?? InitPlane1();
		_black 	= _black 	?? InitPlane1();
		_gray 	= _gray 	?? InitPlane1();
		_gpuOutput = _gpuOutput ?? InitPlane4(false);
		_cpuInput1 = _cpuInput1 ?? InitPlane1(false);
		_cpuInput2 = _cpuInput2 ?? InitPlane1(false);
		_cpuInput3 = _cpuInput3 ?? InitPlane1(false);
		_cpuInput4 = _cpuInput4 ?? InitPlane1(false);
		_cpuInput5 = _cpuInput5 ?? InitPlane1(false);
		_cpuInput6 = _cpuInput6 ?? InitPlane1(false);
		_cpuInput7 = _cpuInput7 ?? InitPlane1(false);
		_cpuInput8 = _cpuInput8 ?? InitPlane1(false);
	}
	public List<SoftwareImagePNG> Planes = new ();
	/// <summary>
	/// Inside a layer, consecutive input slices are merged by maximum into _o. Every mult-th slice
	/// emits one output plane. For example, ZInUM 200 with DesiredStepZ 50 gives mult 4: position 0
	/// sets, 1 and 2 merge, and 3 merges and emits. A null image counts as the black plane.
	/// </summary>
	public void StorePlane(SoftwareImage1 img, Matrix4x4 m)
	{
		var layer = GetLayerForSlice(_inputNumber, out var isDefault);
		var r = img ?? _black;
		if(layer != default)
		{
			decimal mult = Math.Max(1, layer.ZInUM / DesiredStepZ);
			// The default layer has no fixed start slice, so it counts positions with its own
			// counter.
			decimal div = (decimal)(isDefault ? _defaultLayerNumber : _inputNumber - layer.StartSlice) % mult;
			if(div == decimal.Zero)
			{
				_o.Set(r);
			}
			else
			{
				_o.Max(r);
			}
			if(div == mult - decimal.One)
			{
				_gray.CopyFrom1(_o);
				PutPlane(_outputNumber, m);
				_outputNumber++;
				// The output number is incremented before TakeSlice, so the layer records the next
				// plane number.
				layer.TakeSlice(_outputNumber);
			}
			if(isDefault) _defaultLayerNumber++;
		
		} else
		{
			_gray.CopyFrom1(r);
			PutPlane(_outputNumber, m);
			_outputNumber++;
		}
		_inputNumber++;
	}
	private readonly Processor<int, SoftwareImage1, SoftwareImagePNG> _png;
	private SoftwareImage1 _o;
	private SoftwareImage1 _black;
	private SoftwareImage1 _gray;
	public SoftwareImage1 Lookup;
	private int _outputNumber;
	private int _inputNumber;
	private int _defaultLayerNumber;
	public Result Results;
	/// <summary>
	/// Geometry of the finalized grid. EntireD is twice HalfD. DataSizes and Slices exclude the
	/// 4-voxel margin and are divided by AA.
	/// </summary>
	public class Result
	{
		public readonly int Slices;
		public readonly Int3 DataSizes;
		public readonly Matrix4x4 XYZ2IJK;
		public readonly Matrix4x4 XYZ2IJK_Mirrored;
		public readonly Matrix4x4 IJK2XYZ;
		public readonly Matrix4x4 IJK2XYZ_Mirrored;
		public readonly Int3 Resolution;
		public readonly Int3 HalfD;
		public readonly Matrix4x4 T;
		public readonly Matrix4x4 RS;
		public readonly Int4 EntireD;
		public readonly Int4 EntireD4;
		public readonly Vector3 Dimensions;
		public readonly Int3 ReducedD;
		public Result(Int3 resolution, Matrix4x4 t, Matrix4x4 rs, Vector3 dimensions, Int3 reducedD, Int3 aa)
		{
			this.Resolution = resolution;
			HalfD = D3DApp.GetHalfDFromResolution(resolution);
			EntireD = new Int4(HalfD.X*2, HalfD.Y*2, HalfD.Z*2, 0);
			EntireD4 = new Int4(EntireD.X, EntireD.Y, EntireD.Z, 0);
			this.T = t;
			this.RS = rs;
			this.Dimensions = dimensions;
			ReducedD = reducedD;
			Slices = (EntireD.Z - 4) / aa.Z;
			var dataSizes = EntireD.XYZ().Plus(new Int3(-4));
			DataSizes = new Int3(dataSizes.X / aa.X, dataSizes.Y / aa.Y, dataSizes.Z / aa.Z);
			
			// System.Numerics uses row vectors, so T is applied first, then RS, the Y flip from
			// MirrorShift, and a shift by HalfD into index space. The _Mirrored pair omits the
			// flip.
			XYZ2IJK = T * RS*MirrorShift*Matrix4x4.CreateTranslation(HalfD.X, HalfD.Y, HalfD.Z);
			IJK2XYZ = XYZ2IJK.InvertM();
			XYZ2IJK_Mirrored = T * RS*Matrix4x4.CreateTranslation(HalfD.X, HalfD.Y, HalfD.Z);
			IJK2XYZ_Mirrored = XYZ2IJK_Mirrored.InvertM();
		}
		/// <summary>
		/// Strides match the indexing in HasCell: 1 along X, ReducedD.X along Y and
		/// ReducedD.X*ReducedD.Y per word layer.
		/// </summary>
		public Int4 Stride=>new Int4(1, ReducedD.X, ReducedD.X * ReducedD.Y, 0);
	}
	private SoftwareImage4 _gpuOutput;
	private SoftwareImage1 _cpuInput1;
	private SoftwareImage1 _cpuInput2;
	private SoftwareImage1 _cpuInput3;
	private SoftwareImage1 _cpuInput4;
	private SoftwareImage1 _cpuInput5;
	private SoftwareImage1 _cpuInput6;
	private SoftwareImage1 _cpuInput7;
	private SoftwareImage1 _cpuInput8;
	public int OutputNumber => _outputNumber;
	public SoftwareImage4 GPUOutput => _gpuOutput;
	public SoftwareImage1 CPUInput1 => _cpuInput1;
	public SoftwareImage1 CPUInput2 => _cpuInput2;
	public SoftwareImage1 CPUInput3 => _cpuInput3;
	public SoftwareImage1 CPUInput4 => _cpuInput4;
	public SoftwareImage1 CPUInput5 => _cpuInput5;
	public SoftwareImage1 CPUInput6 => _cpuInput6;
	public SoftwareImage1 CPUInput7 => _cpuInput7;
	public SoftwareImage1 CPUInput8 => _cpuInput8;
	/// <summary>
	/// Applies Lookup to the input, then encodes it. The result is null when no encoder is set on
	/// D3DApp.
	/// </summary>
	private SoftwareImagePNG ProcessPNG(SoftwareImage1 input)
	{
		input.ApplyLookup(Lookup);
		return D3DApp.EncodeAsGrayScalePNG?.Invoke(input);
	}
	/// <summary>
	/// After all encodings finish, outputs are placed by their slice id, so Planes keeps slice
	/// order; ids without output leave null entries. Trailing empty planes are then trimmed.
	/// </summary>
	public async Task WaitUntilConvertedAsync()
	{
		await _png.WaitAsync();
		var ids = _png.GetIDs();
		if(ids.Any())
		{
			var images = new SoftwareImagePNG[ids.Max() + 1];
			foreach (var id in ids)
			{
				if(_png.TryGetOutput(id, out var img))
				{
					images[id] = img;
				}
			}
			Planes.AddRange(images);
		}
		CleanupEndSlices();
	}
	/// <summary>
	/// Wraps _gray with the margins and queues it under its slice number. When ProbePos is set, one
	/// gray sample is also recorded at the probe position mapped through m.
	/// </summary>
	private void PutPlane(int slice, Matrix4x4 m)
	{
		var actual = new SoftwareImage1(_gray.Data, _gray.Width, _gray.Height, MarginX, MarginY, _gray.Empty);
		if(ProbePos != default)
		{
			var v = (Vector3.Transform(new Vector3(ProbePos.Value, 0), m));
			_probe.Add(_gray.Sample((int)v.X, (int)v.Y));
		}
		_png.AddTask(slice, actual);
	}
	private void CleanupEndSlices()
	{
		var p = Planes;
		while(p.Any())
		{
			if(p.Last().Empty != true) break;
			p.RemoveAt(p.Count - 1);
		}
	}
	private readonly List<byte> _probe = new ();
	public byte[] GetProbe()
	{
		return _probe.ToArray();
	}
	public int MarginX;
	public int MarginY;
	public Vector2? ProbePos;
	/// <summary>
	/// Maps model space to resolved pixel space, dividing X and Y by AA. Unless mirrored, Y is
	/// flipped to height-1-y; with height 200, y 0 becomes 199.
	/// </summary>
	public Matrix4x4 GetTransformation2Resolved()
	{
		var m = Matrix4x4.CreateScale(Scaling3) * Results.XYZ2IJK * Matrix4x4.CreateScale(1.0f / AA.X, 1.0f / AA.Y, 1);
		if (!MirrorAlongShortestAxis)
		{
			var height = RequestedResolution.Y/AA.Y;
			m *= Matrix4x4.CreateScale(1, -1, 1)*Matrix4x4.CreateTranslation(0, height - 1, 0);			
		}
		return m;
	}
	/// <summary>
	/// The first layer whose range contains the slice wins. Otherwise the layer marked by range
	/// -1..-1 is used. isDefault is also true when neither exists, because both are null.
	/// </summary>
	private SlicingRequest.SlicingLayer GetLayerForSlice(int sliceNumber, out bool isDefault)
	{
		var ret = _layers.FirstOrDefault(layer=>layer.StartSlice<=sliceNumber && sliceNumber<=layer.EndSlice);
		var def = _layers.FirstOrDefault(layer => layer.StartSlice == -1 && layer.EndSlice == -1);
		if (def != default && ret == default)
		{
			ret = def;
		}
		isDefault = ret == def;
		return ret;
	}
	public IReadOnlyCollection<SlicingRequest.SlicingLayer> Layers => _layers;
	/// <summary>
	/// Layer names plus "Model", without "Fast", plus "Empty" when a probe is set. Union drops
	/// duplicates.
	/// </summary>
	public IEnumerable<string> LayerPrefixes => 
		_layers.Select(l=>l.Name).Union(new []{"Model"}).Except(new []{"Fast"}).Union(ProbePos == default ? Array.Empty<string>() : new []{"Empty"}).ToArray();

	/// <summary>
	/// Converts an output slice index into an input slice count by adding each layer's step ratio.
	/// For example, ZInUM 200 with step 50 adds 4 per slice. Without layers the position is divided
	/// by the step instead.
	/// </summary>
	public int RecomputeSlice(int slice, decimal posInUM)
	{
		var z = _unslab ? DesiredStepZ : VoxelInUMs.Z;
		if (_layers == null || _layers.Count == 0)
			return (int)(posInUM/z);
		var count = 0;
		for (int i = 0; i < slice; i++)
		{
			var l = GetLayerForSlice(count, out _);
			if (l != null)
				count += (int)Math.Max(1, l.ZInUM / z);
			else
				count++;
		}
		return count;
	}
	/// <summary>
	/// Flips every bit, margins and padding included.
	/// </summary>
	public void Invert()
	{
		if (Volume == null)
			return;
		for (int i = 0; i < Volume.Length; i++)
		{
			var v = Volume[i];
			v = v ^ uint.MaxValue;
			Volume[i] = v;
		}
	}
}
}
