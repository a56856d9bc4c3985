using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using Dental.VisLibPP.FileFormats;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// <para>Instanced Renderer base class. Use by inheriting from it and implementing <see cref="TransformInstance"/>.</para>
/// <para>More detailed descriptions for certain functions can be found in <see cref="RendererBase"/>.</para>
/// </summary>
public abstract class InstancedRenderer<T> : RendererBase, IInstancedRenderer, IJSONRenderer where T : struct
{
    private readonly List<T> _data = new ();
    /// <summary>
    /// These hold the original mesh, so that overriding the geometry can later fall back to it.
    /// </summary>
    private readonly int[] _instanceIndices;
    private readonly Vertex[] _instanceVertices;

    // swap-out-functionality:
    private int[]? _overriddenInstanceIndices;
    private Vertex[]? _overriddenInstanceVertices;
    private int _cpuVersion;
    private int _gpuVersion = -1;
    protected InstancedRenderer (D3DApp target, Vertex[] instanceVertices, int[] instanceIndices) : base (target)
    {
        _instanceVertices = Vertices = instanceVertices;
        _instanceIndices = Indices = instanceIndices;
    }
    protected InstancedRenderer (D3DApp target, GeometryBlock b) : base (target)
    {
        _instanceVertices = Vertices = b.Vertices;
        _instanceIndices = Indices = b.Indices;
        // The GPU buffers are shared from the geometry block, so this renderer does not build its
        // own mesh buffers for this case.
        VertexBuffer = b.VertexBuffer;
        IndexBuffer = b.IndexBuffer;
    }
    public override bool DoesCustomRendering () => true;
    protected List<T> Data => _data;

    protected override void RequestUpdate ()
    {
        Interlocked.Increment (ref _cpuVersion);
        base.RequestUpdate ();
    }

    public void AddInstance (T i)
    {
        _data.Add (i);
        RequestUpdate ();
    }
    public void AddInstances (IEnumerable<T> @is)
    {
        _data.AddRange (@is);
        RequestUpdate ();
    }
    public void SetInstances (IEnumerable<T> @is)
    {
        _data.Clear ();
        _data.AddRange (@is);
        RequestUpdate ();
    }
    public void UpdateInstance (int idx, T i)
    {
        _data[idx] = i;
        RequestUpdate ();
    }
    public void ClearAllInstances ()
    {
        _data.Clear ();
        RequestUpdate ();
    }
    public void RemoveInstance (int idx)
    {
        _data.RemoveAt (idx);
        RequestUpdate ();
    }

    protected override void DoRenderPossiblyTransparentParts ()
    {
        // render everything, because calls are too expensive / not supported
        SetMatrixConversion ();
        DrawBuffers ();
    }
    protected override void CustomRendering (DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i)
    {
        var newVersion = _cpuVersion;
        // The version is claimed before building the instances, so a change made during the build
        // triggers another upload on a later frame.
        var oldVersion = Interlocked.Exchange (ref _gpuVersion, newVersion);
        if (oldVersion != newVersion)
        {
            SetInstanceBufferSafe (new DX_Buffer_Vertex<TransformedInstance> (Target.ImmediateContext, GetTransformedInstances ()));
        }

        // A null index buffer means the mesh is drawn as a plain triangle list.
        if (i == null)
            Target.DrawInstancedTriangles (v, _instanceBuffer);
        else
            Target.DrawIndexedInstancedTriangles (v, i, _instanceBuffer);
    }
    private TransformedInstance[] GetTransformedInstances ()
    {
        var data = _data.ToArray ();
        var result = new TransformedInstance[data.Length];
        for (var i = 0; i < data.Length; ++i)
        {
            TransformInstance (ref data[i], out var mV, out var mN, out var yShrink);
            result[i] = new TransformedInstance (ref mV, ref mN, yShrink);
        }

        return result;
    }
    private TransformedVertex[] GetTransformedVertices ()
    {
        var data = _data.ToArray ();
        var result = new TransformedVertex[data.Length];
        for (var i = 0; i < data.Length; ++i)
        {
            TransformInstance (ref data[i], out var mV, out var mN, out var yShrink);
            result[i] = new TransformedVertex (ref mV, yShrink);
        }

        return result;
    }
    public T[] GetTransformedData (Matrix4x4 mv)
    {
        var data = _data.ToArray ();
        var result = new T[data.Length];
        for (var i = 0; i < data.Length; ++i)
        {
            // Items are transformed into new values, and the stored instances are left unchanged.
            TransformData (ref data[i], ref mv, out result[i]);
        }

        return result;
    }

    private DX_Buffer_Vertex<TransformedInstance>? _instanceBuffer;
    private void SetInstanceBufferSafe (DX_Buffer_Vertex<TransformedInstance>? set)
    {
        Interlocked.Exchange (ref _instanceBuffer, set)?.Dispose ();
    }
    protected override void DisposeGPUObjects ()
    {
        SetInstanceBufferSafe (null);
        base.DisposeGPUObjects ();
    }

    /// <summary>
    /// Exports to a geometry object.
    /// </summary>
    /// <returns>A geometry object that can be exported to a file.</returns>
    public Geometry ToGeometry ()
    {
        var g = new Geometry (DataPath, false);
        ToLists (g.Vertices, g.Indices);
        return g;
    }
    /// <summary>
    /// Access the geometry, i.e. vertices and indices.
    /// </summary>
    /// <param name="dstV">The list to add vertices to.</param>
    /// <param name="dstI">The list to add indices to.</param>
    public void ToLists (List<Vertex> dstV, List<int> dstI)
    {
        var vs = ActualInstanceVertices;
        var iS = ActualInstanceIndices;
        var arr = _data.ToArray ();
        for (var iGlobal = 0; iGlobal < arr.Length; ++iGlobal)
        {
            TransformInstance (ref arr[iGlobal], out var mV, out var mN, out var yShrink);
            var baseI = dstV.Count;
            dstV.AddRange (vs.Select (v => v.Transform (ref mV, ref mN, yShrink)));
            dstI.AddRange (iS.Select (i => i + baseI));
        }
    }
    /// <summary>
    /// Access the geometry, i.e. vertices and indices.
    /// </summary>
    /// <param name="dstV">The list to add vertices to.</param>
    /// <param name="dstI">The list to add indices to.</param>
    /// <param name="global">A transformation to apply to every vertex after the local transformation applied by the renderer.</param>
    public void ToLists (List<Vertex> dstV, List<int> dstI, Matrix4x4 global)
    {
        var vs = ActualInstanceVertices;
        var iS = ActualInstanceIndices;
        var arr = _data.ToArray ();
        for (var iGlobal = 0; iGlobal < arr.Length; ++iGlobal)
        {
            TransformInstance (ref arr[iGlobal], out var mV, out var mN, out var yShrink);
            var baseI = dstV.Count;
            // Here the global matrix applies after the per-instance one. The normal matrix is then
            // rebuilt from the combined matrix, because reusing mN would leave out the global
            // part.
            mV *= global;
            mN = Vertex.GetNormalTransformation (mV);
            dstV.AddRange (vs.Select (v => v.Transform (ref mV, ref mN, yShrink)));
            dstI.AddRange (iS.Select (i => i + baseI));
        }
    }
    /// <summary>
    /// Actual indices. Accounts for overridden indices.
    /// </summary>
    protected int[] ActualInstanceIndices => _overriddenInstanceIndices ?? _instanceIndices;
    /// <summary>
    /// Actual vertices. Accounts for overridden vertices.
    /// </summary>
    protected Vertex[] ActualInstanceVertices => _overriddenInstanceVertices ?? _instanceVertices;
    /// <summary>
    /// Overrides the instanced vertices and indices by temporarily replacing them with others.
    /// </summary>
    /// <param name="vs">The vertices to use.</param>
    /// <param name="es">The indices to use.</param>
    protected void SetOverriddenBuffers (Vertex[] vs, int[] es)
    {
        // Comparison is by reference. Passing equal but different arrays still refills the
        // buffers.
        if (_overriddenInstanceVertices == vs && _overriddenInstanceIndices == es)
            return; // nothing changed
        _overriddenInstanceVertices = vs;
        _overriddenInstanceIndices = es;
        OverrideGeometry ();
    }

    #region Binary

    protected abstract void TransformInstance (
        ref T i,
        out Matrix4x4 mV,
        out Matrix4x4 mN,
        out float yShrink);

    protected abstract void TransformData (
        ref T input,
        ref Matrix4x4 mv,
        out T output);

    public abstract string GetTypeString ();

    public abstract int GetDataSize ();

    public abstract void SerializeData (T data, List<byte> bytes);

    public abstract T DeserializeData (byte[] bytes, int pos);


    public void SerializeToBinary (List<byte> bytes)
    {
        // The layout is 1 version byte, a 4-byte count, and count × GetDataSize bytes. There is no
        // sub-index block, unlike the geometry-shader format, so the two formats cannot be
        // exchanged.
        var extra = Data.Count * GetDataSize () + 4 + 1;
        bytes.Capacity += extra;

        bytes.Add (1); // version number
        bytes.AddRange (BitConverter.GetBytes (Data.Count));
        foreach (var d in Data)
        {
            SerializeData (d, bytes);
        }
    }

    public void DeserializeFromBinary (byte[] bytes, int pos)
    {
        _ = bytes[pos++]; // version number
        var count = BitConverter.ToInt32 (bytes, pos);
        pos += 4;
        var size = GetDataSize ();
        // The count is checked against the bytes remaining before allocating. The long product
        // prevents int overflow.
        if (count < 0 || (long) count * size > bytes.Length - pos)
        {
            throw new ArgumentOutOfRangeException (nameof (bytes));
        }

        var data = new T[count];
        for (var i = 0; i < count; ++i)
        {
            data[i] = DeserializeData (bytes, pos);
            pos += size;
        }

        ClearAllInstances ();
        AddInstances (data);
    }
    #endregion
    #region Text

    protected abstract IEnumerable<T> InternalDeserializeFromText (string s);
    public void DeserializeFromText (string s)
    {
        var data = InternalDeserializeFromText (s);
        ClearAllInstances ();
        AddInstances (data);
    }
    #endregion
    #region Overriding

    private void OverrideGeometry ()
    {
        var vs = ActualInstanceVertices;
        var iS = ActualInstanceIndices;
        // Vertices and Indices are swapped atomically, and the GPU buffers are refilled only if
        // either reference actually changed.
        var oldV = Interlocked.Exchange (ref Vertices, vs);
        var oldI = Interlocked.Exchange (ref Indices, iS);
        var verticesUnchanged = oldV == vs;
        var indicesUnchanged = oldI == iS;
        if (verticesUnchanged && indicesUnchanged)
            return;
        FillBuffers ();
    }
    /// <summary>
    /// Provides the instance geometry for slicing together with the per-instance transformations.
    /// </summary>
    public Tuple<SlicingVertex[], int[], TransformedVertex[]> GetSlicingGeometry ()
    {
        return new Tuple<SlicingVertex[], int[], TransformedVertex[]> (
            ActualInstanceVertices.Select (v => new SlicingVertex (v.Position)).ToArray (),
            ActualInstanceIndices,
            GetTransformedVertices ());
    }
    #endregion
    #region Hovering

    /// <summary>
    /// Directly performs a hit test and asks one for the information in <see cref="InstanceInformation"/>
    /// </summary>
    /// <returns>The information to display or <code>null</code>.</returns>
    public string? ReactToHover ()
    {
        var ii = InstanceInformation;
        if (ii == null)
        {
            return null;
        }

        var map = InstanceMap;
        if (map == null)
        {
            return null;
        }

        var result = GetFirstHit ();
        if (result == null)
        {
            return null;
        }

        var instanceID = (int) result.InstanceID;
        // A hit instance must exist both in the data and in the map. Otherwise there is no
        // tooltip.
        if (instanceID < 0 || instanceID >= _data.Count)
        {
            return null;
        }

        return instanceID < map.Count ? ii (map.ElementAt (instanceID)) : null;
    }

    /// <summary>
    /// Delegate type for user-definable hovering-behavior.
    /// </summary>
    /// <param name="o">The object mapped using <see cref="InstanceMap"/>.</param>
    /// <returns>The string to display.</returns>
    public delegate string InstanceInformationProc (object o);
    /// <summary>
    /// Optional delegate responsible for inserting actual information from the objects inside <see cref="InstanceMap"/> to strings.
    /// </summary>
    public InstanceInformationProc? InstanceInformation;
    /// <summary>
    /// Maps between an ordered list of arbitrary objects (could be e.g. possible edge-markings) and the <see cref="_data"/> (one item from the list must correspond to one datum) to
    /// provide information for hovering about renderings.
    /// </summary>
    public IReadOnlyList<object>? InstanceMap { get; set; }

    #endregion
    public void InstancedRendering ()
    {
        // Opaque parts are drawn before the possibly transparent ones.
        DoRenderOpaqueParts ();
        DoRenderPossiblyTransparentParts ();
    }
}
