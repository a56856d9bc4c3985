/*
 * Holds a list of instances, each a user struct plus material ID, renderer ID, Z bias and Y
 * shrink, and draws them all as copies of one template mesh. Any change to the list bumps a CPU
 * version counter. On the next custom render the instance buffer is rebuilt only if that counter
 * differs from the one last uploaded. Subclasses supply the per-instance transform, the binary
 * record size and codec, and text parsing. The same transform also bakes instances into plain
 * vertex lists, slicing data and hover lookup.
 */
using Dental.Utils.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.DirectX.Utils;
using Dental.VisLibPP.FileFormats;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using Vortice.Direct3D11;
using Vortice.Mathematics;

namespace Dental.VisLibPP.Renderers.Primitive
{
	public abstract class MaterialInstancedRenderer<T> : RendererBase, IInstancedRenderer, IHoverRenderer, IJSONRenderer where T : struct
	{
		/// <summary>
		/// One instance: subclass data plus the values copied into the GPU instance record.
		/// </summary>
		public struct MaterialT
		{
			public readonly T Data;
			public readonly int MaterialID;
			public readonly int RendererID;
			public readonly float ZBias;
			public readonly float YShrink;
			/// <summary>
			/// A RendererID of -1 means the owning renderer's ID is used when the instance buffer
			/// is built.
			/// </summary>
			public MaterialT ( T data, int materialID, int rendererID = -1, float zBias = 0, float yShrink = 1 ) {
				Data = data;
				MaterialID = materialID;
				RendererID = rendererID;
				ZBias = zBias;
				YShrink = yShrink;
			}
		}
		readonly List<MaterialT> _data = [];
		readonly int[] _instanceIndices;
		readonly Vertex[] _instanceVertices;
		int[]? _overriddenInstanceIndices;
		Vertex[]? _overriddenInstanceVertices;
		/// <summary>
		/// _gpuVersion starts at -1 while _cpuVersion starts at 0, so the first custom render
		/// always builds the instance buffer.
		/// </summary>
		int _cpuVersion;
		int _gpuVersion = -1;
		DX_Buffer_Vertex<MaterialTransformedInstance>? _instanceBuffer;
		protected MaterialInstancedRenderer ( D3DApp target, Vertex[] instanceVertices, int[] instanceIndices ) : base ( target ) {
			_instanceVertices = Vertices = instanceVertices;
			_instanceIndices = Indices = instanceIndices;
		}
		protected MaterialInstancedRenderer ( D3DApp target, GeometryBlock b ) : base ( target ) {
			_instanceVertices = Vertices = b.Vertices;
			_instanceIndices = Indices = b.Indices;
			VertexBuffer = b.VertexBuffer;
			IndexBuffer = b.IndexBuffer;
		}

		public override bool DoesCustomRendering () => true;
		protected List<MaterialT> Data => _data;
		public MaterialT[] Instances => _data.ToArray ();
		protected override void RequestUpdate () {
			Interlocked.Increment ( ref _cpuVersion );
			base.RequestUpdate ();
		}

		/// <summary>
		/// Mutators edit _data and then bump the version through RequestUpdate so the GPU copy is
		/// rebuilt.
		/// </summary>
		public void AddInstances ( IEnumerable<MaterialT> @is ) {
			_data.AddRange ( @is );
			RequestUpdate ();
		}
		public void SetInstances ( IEnumerable<MaterialT> @is, bool omitUpdate = false ) {
			_data.Clear ();
			_data.AddRange ( @is );
			// Still bumps _cpuVersion so the instance buffer is rebuilt on the next draw, but
			// skips the base-class update request.
			if ( omitUpdate ) {
				Interlocked.Increment ( ref _cpuVersion );
				return;
			}
			RequestUpdate ();
		}
		public void ClearAllInstances () {
			_data.Clear ();
			RequestUpdate ();
		}
		public void RemoveInstance ( int idx ) {
			_data.RemoveAt ( idx );
			RequestUpdate ();
		}

		protected abstract void TransformInstance ( ref MaterialT i, ref Matrix4x4 mV, ref Matrix4x4 mN );


		protected override void DoRenderPossiblyTransparentParts () {
			SetMatrixConversion ();
			DrawBuffers ();
		}

		protected override void CustomRendering ( DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index? i ) {
			var ov = _cpuVersion;
			// Records the version being uploaded and compares it with the previous one in a single
			// exchange. A version bumped during the rebuild therefore still differs next frame and
			// triggers another rebuild.
			if ( Interlocked.Exchange ( ref _gpuVersion, ov ) != ov ) {
				SetInstanceBufferSafe ( new ( Target.ImmediateContext, GetMaterialTransformedInstances () ) );
			}
			if ( i == null ) {
				Target.DrawMaterialInstancedTriangles ( v, _instanceBuffer! );
			} else {
				Target.DrawMaterialIndexedInstancedTriangles ( v, i, _instanceBuffer! );
			}
		}

		MaterialTransformedInstance[] GetMaterialTransformedInstances () {
			var ins = _data.ToArray ();
			var ret = new MaterialTransformedInstance[ins.Length];
			for ( int i = 0; i < ins.Length; i++ ) {
				var mV = Matrix4x4.Identity;
				var mN = Matrix4x4.Identity;
				TransformInstance ( ref ins[i], ref mV, ref mN );
				// Falls back to SequenceID, then to this renderer's RendererID.
				var rID = ins[i].RendererID; if ( rID == -1 ) rID = ( int ) ( SequenceID ?? RendererID );
				ret[i] = new ( ref mV, ref mN, ins[i].MaterialID, rID, ins[i].ZBias, ins[i].YShrink );
			}
			return ret;
		}
		TransformedVertex[] GetTransformedVertices () {
			var ins = _data.ToArray ();
			var ret = new TransformedVertex[ins.Length];
			for ( int i = 0; i < ins.Length; i++ ) {
				var mV = Matrix4x4.Identity;
				var mN = Matrix4x4.Identity;
				TransformInstance ( ref ins[i], ref mV, ref mN );
				ret[i] = new ( ref mV, ins[i].YShrink );
			}
			return ret;
		}
		/// <summary>
		/// Applies the subclass TransformData to a snapshot of every instance with the caller's
		/// matrix.
		/// </summary>
		public T[] GetTransformedData ( Matrix4x4 mv ) {
			var ins = _data.ToArray ();
			var ret = new T[ins.Length];
			for ( int i = 0; i < ins.Length; i++ ) {
				TransformData ( ref ins[i], ref mv, out ret[i] );
			}
			return ret;
		}

		/// <summary>
		/// Swaps in the new buffer before disposing the old one.
		/// </summary>
		void SetInstanceBufferSafe ( DX_Buffer_Vertex<MaterialTransformedInstance>? set ) {
			var old = Interlocked.Exchange ( ref _instanceBuffer, set );
			old?.Dispose ();
		}

		protected override void DisposeGPUObjects () {
			SetInstanceBufferSafe ( null );
			base.DisposeGPUObjects ();
		}

		public abstract string GetTypeString ();

		/// <summary>
		/// Bakes every instance into one mesh tagged with DataPath.
		/// </summary>
		public Geometry ToGeometry () {
			var ret = new Geometry ( DataPath );
			ToLists ( ret.Vertices, ret.Indices );
			return ret;
		}

		/// <summary>
		/// Appends a transformed copy of the template mesh per instance. Indices are shifted by the
		/// vertex count before that copy: with a 24-vertex template, the second instance's index 0
		/// becomes 24 (when dstV started empty).
		/// </summary>
		public void ToLists ( List<Vertex> dstV, List<int> dstI ) {
			var vs = ActualInstanceVertices;
			var es = ActualInstanceIndices;
			var m = _data.ToArray ();
			for ( int ind = 0; ind < m.Length; ind++ ) {
				var mv = Matrix4x4.Identity;
				var mn = Matrix4x4.Identity;
				TransformInstance ( ref m[ind], ref mv, ref mn );
				var baseI = dstV.Count;
				dstV.AddRange ( vs.Select ( v => v.Transform ( ref mv, ref mn, m[ind].YShrink ) ) );
				dstI.AddRange ( es.Select ( i => i + baseI ) );
			}
		}
		public void ToLists ( List<Vertex> dstV, List<int> dstI, Matrix4x4 global ) {
			var vs = ActualInstanceVertices;
			var es = ActualInstanceIndices;
			var m = _data.ToArray ();
			for ( int ind = 0; ind < m.Length; ind++ ) {
				var mv = Matrix4x4.Identity;
				var mn = Matrix4x4.Identity;
				TransformInstance ( ref m[ind], ref mv, ref mn );
				var baseI = dstV.Count;
				// The instance transform comes first, then the global one, and the normal matrix
				// is recomputed from the combined matrix.
				mv *= global;
				mn = Vertex.GetNormalTransformation ( mv );
				dstV.AddRange ( vs.Select ( v => v.Transform ( ref mv, ref mn, m[ind].YShrink ) ) );
				dstI.AddRange ( es.Select ( i => i + baseI ) );
			}
		}

		/// <summary>
		/// An override set by a subclass replaces the constructor's template mesh everywhere the
		/// template is used.
		/// </summary>
		protected int[] ActualInstanceIndices => _overriddenInstanceIndices ?? _instanceIndices;
		protected Vertex[] ActualInstanceVertices => _overriddenInstanceVertices ?? _instanceVertices;

		/// <summary>
		/// Compares by reference, so passing the same arrays again does nothing.
		/// </summary>
		protected void SetOverriddenBuffers ( Vertex[]? vs, int[]? es ) {
			if ( _overriddenInstanceVertices == vs && _overriddenInstanceIndices == es )
				return;
			_overriddenInstanceVertices = vs; _overriddenInstanceIndices = es;
			OverrideGeometry ();
		}

		void OverrideGeometry () {
			var v = ActualInstanceVertices;
			var e = ActualInstanceIndices;

			var ov = Interlocked.Exchange ( ref Vertices, v );
			var oe = Interlocked.Exchange ( ref Indices, e );
			// Buffers are refilled only if the vertex or index array reference actually changed.
			var vc = ov == v;
			var c = oe == e;
			if ( vc && c )
				return;
			FillBuffers ();
		}

		public void SerializeToBinary ( List<byte> bytes ) {
			// Layout: byte 1, Int32 count, then count records of GetDataSize bytes. Capacity is
			// grown by that amount first.
			var newCapacityToBe = Data.Count * GetDataSize () + sizeof ( Int32 ) + 1;
			bytes.Capacity += newCapacityToBe;
			bytes.Add ( 1 );
			bytes.AddRange ( BitConverter.GetBytes ( Data.Count ) );
			foreach ( var data in Data ) {
				SerializeData ( data, bytes );
			}
		}

		public abstract void SerializeData ( MaterialT data, List<byte> bytes );

		/// <summary>
		/// The leading byte is skipped, so any value is accepted.
		/// </summary>
		public void DeserializeFromBinary ( byte[] bytes, int pos ) {
			var ver = bytes[pos++];
			var count = BitConverter.ToInt32 ( bytes, pos ); pos += 4;
			var dataSize = GetDataSize ();
			// The product is taken as long so a large count cannot overflow. For example, count 3
			// with a 36-byte record needs 108 bytes after the header.
			if ( count < 0 || ( long ) count * dataSize > bytes.Length - pos )
				throw new ArgumentException ( "Instance count exceeds the available data.", nameof ( bytes ) );
			var mats = new MaterialT[count];
			for ( int i = 0; i < count; i++ ) {
				mats[i] = DeserializeData ( bytes, pos );
				pos += dataSize;
			}
			// Replaces all instances rather than appending.
			ClearAllInstances ();
			AddInstances ( mats );
		}

		public abstract int GetDataSize ();

		public abstract MaterialT DeserializeData ( byte[] bytes, int pos );

		/// <summary>
		/// Parses the text fully before clearing, so existing instances stay in place if parsing
		/// throws.
		/// </summary>
		public void DeserializeFromText ( string s ) {
			var ms = InternalDeserializeFromText ( s );
			ClearAllInstances ();
			AddInstances ( ms );
		}

		protected abstract IEnumerable<MaterialT> InternalDeserializeFromText ( string s );

		/// <summary>
		/// Returns the template mesh positions, its indices and one transform plus YShrink per
		/// instance, without baking the instances.
		/// </summary>
		public Tuple<SlicingVertex[], int[], TransformedVertex[]> GetSlicingGeometry () =>
			new ( ActualInstanceVertices.Select ( v => new SlicingVertex ( v.Position ) ).ToArray (),
				ActualInstanceIndices, GetTransformedVertices () );

		/// <summary>
		/// Opaque parts are drawn before possibly transparent ones.
		/// </summary>
		public void InstancedRendering () {
			DoRenderOpaqueParts ();
			DoRenderPossiblyTransparentParts ();
		}
		protected override bool MaterialIsSet => true;

		/// <summary>
		/// Does nothing until SetMaterials has supplied a table.
		/// </summary>
		protected override void SetCustomMaterials () {
			var cm = _customMaterials;
			if ( cm == null )
				return;
			Target.SetMaterials ( cm );
		}

		/// <summary>
		/// Compares by reference; a new table requests a redraw of the whole target.
		/// </summary>
		public void SetMaterials ( PerMaterial[]? ms ) {
			if ( ms == _customMaterials )
				return;
			_customMaterials = ms;
			Target.RequestUpdate ();
		}

		PerMaterial[]? _customMaterials;

		/// <summary>
		/// Transform the current data to given global coordinate.
		/// </summary>
		/// <param name="input">Input data</param>
		/// <param name="mv">View transform</param>
		/// <param name="output">Output data</param>
		protected abstract void TransformData ( ref MaterialT input, ref Matrix4x4 mv, out T output );
		public delegate string MaterialInformationProc ( int materialID );
		public MaterialInformationProc? MaterialInformation;

		/// <summary>
		/// Returns null without a callback, without a hit, or when the hit's instance ID falls
		/// outside the current list. Otherwise it describes the material of the hit instance.
		/// </summary>
		public string? ReactToHover () {
			var mInfo = MaterialInformation;
			if ( mInfo == null )
				return null;
			var res = GetFirstHit ();
			if ( res == null )
				return null;
			var iID = ( int ) res.InstanceID;
			if ( iID < 0 || iID >= _data.Count )
				return null;
			return mInfo ( _data[iID].MaterialID );
		}

		public IReadOnlyList<object>? InstanceMap { get ; set; }
	}
}
