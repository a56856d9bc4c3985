/*
 * Keeps a CPU-side list of data items, expands each one into GPU vertices through ToVertices, and
 * draws them by running the vertex shader with each geometry shader over points, lines or
 * triangles. Every change to the data bumps a CPU version counter. CustomRendering compares that
 * counter with the last uploaded version and rebuilds the instance buffer and the optional
 * sub-index buffer only when the two differ. Optional sub-indices turn line and triangle draws
 * into indexed draws, and they also decide how hover hits and ToInstances map primitives back to
 * InstanceMap entries. The binary form is a version byte, a sub-index flag, the optional
 * sub-indices, then a count and fixed-size items.
 */
using Dental.Utils;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX.Buffers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;

namespace Dental.VisLibPP.Renderers.Primitive;

/// <summary>
/// <para>For rendering "points" as primitive geometry-shader triangles or lines.</para>
/// <para>More detailed descriptions for certain functions can be found in <see cref="RendererBase"/>.</para>
/// </summary>
/// <typeparam name="TData">The CPU-side data representation (e.g. edge center + vector = dental impression marking).</typeparam>
/// <typeparam name="TGPU">The GPU-processable data for rendering (e.g. the vertex from which to grow the geometry).</typeparam>
public abstract class GeometryShaderRenderer<TData, TGPU> : RendererBase, IGeometryShaderRenderer, IJSONRenderer
    where TData : struct
    where TGPU : unmanaged
{
    private readonly List<TData> _data = new();
    private int _cpuVersion;
    /// <summary>
    /// Starts at -1 while _cpuVersion starts at 0, so the first CustomRendering always uploads.
    /// </summary>
    private int _gpuVersion = -1;
    /// <summary>
    /// Replaced only through SetInstanceBufferSafe, which disposes the buffer it replaces.
    /// </summary>
    private DX_Buffer_Vertex<TGPU> _instanceBuffer;
    protected GeometryShaderRenderer (D3DApp target) : base (target) { }
    public delegate string InstanceInformationProc (object o);
    /// <summary>
    /// Read by ReactToHover; while null, hovering yields no text.
    /// </summary>
    public InstanceInformationProc? InstanceInformation;
    public override bool DoesCustomRendering () => true;

    /// <summary>
    /// GetConvertedVertices concatenates these outputs in data order, so GPU vertex positions and
    /// sub-indices refer to that flattened array.
    /// </summary>
    protected abstract TGPU[] ToVertices (TData data); // use as few vertices as possible!
    protected abstract string GetVertexShader ();
    protected abstract string[] GetGeometryShaders ();
    protected abstract bool UseTriangles ();
    protected abstract bool UsePoints ();
    public abstract int VerticesPerDataItem { get; }

    public abstract void ToLists (List<Vertex> dstV, List<int> dstI, Matrix4x4 global);
    public void ToLists (List<Vertex> dstV, List<int> dstI)
    {
        ToLists (dstV, dstI, Matrix4x4.Identity);
    }
    /// <summary>
    /// Appends one InstanceMap entry per drawn primitive. Without sub-indices the whole map is
    /// copied; with sub-indices the first index of each primitive picks the entry.
    /// </summary>
    public void ToInstances (List<object> dstO)
    {
        var si = SubIndices;
        var map = InstanceMap;
        if (map == null)
        {
            return;
        }

        if (si == null)
        {
            dstO.AddRange (map);
            return;
        }

        // If both UsePoints and UseTriangles return true, the later check wins and the step is 3.
        var stepSize = 2; // default: line
        if (UsePoints ())
        {
            stepSize = 1; // points
        }

        if (UseTriangles ())
        {
            stepSize = 3; // triangles
        }

        // A trailing partial primitive is skipped. For lines with si.Length 7, i takes 0, 2 and 4;
        // at i = 6 the test 7 < 7 fails, so 3 entries are added.
        for (var i = 0; i + stepSize - 1 < si.Length; i += stepSize)
        {
            // Indices beyond the map yield null entries rather than throwing.
            dstO.Add (map.ElementAtOrDefault (si[i]));
        }
    }

    protected List<TData> Data => _data;
    public IReadOnlyList<TData> ROData => _data;
    protected override void RequestUpdate ()
    {
        // Incrementing atomically makes the next CustomRendering see a new version and re-upload.
        Interlocked.Increment (ref _cpuVersion);
        base.RequestUpdate ();
    }
    public void AddInstance (TData i)
    {
        _data.Add (i);
        RequestUpdate ();
    }
    public void AddInstances (IEnumerable<TData> @is)
    {
        _data.AddRange (@is);
        RequestUpdate ();
    }
    public void SetInstances (IEnumerable<TData> @is)
    {
        _data.Clear ();
        _data.AddRange (@is);
        RequestUpdate ();
    }
    public void UpdateInstance (int idx, TData i)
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

    private void SetInstanceBufferSafe (DX_Buffer_Vertex<TGPU>? set)
    {
        // Swaps in the new buffer and disposes the previous one, if there was one.
        Interlocked.Exchange (ref _instanceBuffer, set)?.Dispose ();
    }
    protected override void DisposeGPUObjects ()
    {
        SetInstanceBufferSafe (null);
        SetSubIndexBufferSafe (null);
        base.DisposeGPUObjects ();
    }

    protected override void DoRenderPossiblyTransparentParts ()
    {
        // render everything, because calls are too expensive / not supported
        SetMatrixConversion ();
        DrawBuffers ();
    }
    protected override void CustomRendering (DX_Buffer_Vertex<Vertex> v, DX_Buffer_Index i)
    {
        // Read once so the upload below and the choice of indexed or plain draw calls agree within
        // this frame.
        var hasSubIndices = _subIndices != null;
        var newVersion = _cpuVersion;
        // If data changes after _cpuVersion is read, the counter moves past the stored value and
        // the next frame uploads again.
        var oldVersion = Interlocked.Exchange (ref _gpuVersion, newVersion);
        if (oldVersion != newVersion)
            // upload data
        {
            var instances = GetConvertedVertices ();
            SetInstanceBufferSafe (new DX_Buffer_Vertex<TGPU> (Target.ImmediateContext, instances));
            SetSubIndexBufferSafe (hasSubIndices ? new DX_Buffer_Index (Target.ImmediateContext, _subIndices!) : null);
        }

        // call now
        var v0 = GetVertexShader ();
        // Each geometry shader issues its own draw call over the same buffers.
        foreach (var gp in GetGeometryShaders ())
        {
            // Points are checked first, and point draws never use the sub-index buffer.
            if (UsePoints ())
            {
                Target.DrawFromPoints (v0, gp, _instanceBuffer);
            } else if (UseTriangles ())
            {
                if (hasSubIndices)
                    Target.DrawFromTriangles (v0, gp, _instanceBuffer, _subIndexBuffer!);
                else
                    Target.DrawFromTriangles (v0, gp, _instanceBuffer);
            } else
            {
                if (hasSubIndices)
                    Target.DrawFromLines (v0, gp, _instanceBuffer, _subIndexBuffer!);
                else
                    Target.DrawFromLines (v0, gp, _instanceBuffer);
            }
        }
    }
    protected TGPU[] GetConvertedVertices ()
        => _data.SelectMany (ToVertices).ToArray ();
    #region Binary

    public abstract int GetDataSize ();
    public abstract void SerializeData (TData data, List<byte> bytes);

    public abstract TData DeserializeData (byte[] bytes, int pos);

    public void SerializeToBinary (List<byte> bytes)
    {
        // Reserves 2 header bytes, a 4-byte count and the items, plus 4 bytes per sub-index and a
        // 4-byte length. For example, 3 items of 16 bytes and 5 sub-indices give 48 + 6 + 20 + 4 =
        // 78.
        var extra = Data.Count * GetDataSize () + 4 + 2;
        if (_subIndices != null)
        {
            extra += _subIndices.Length * 4 + 4;
        }

        bytes.Capacity += extra;

        bytes.Add (1); // version number
        // A flag of 1 means a sub-index block follows; the reader tests for exactly 1.
        bytes.Add ((byte) (_subIndices != null ? 1 : 0));
        if (_subIndices != null)
        {
            bytes.AddRange (BitConverter.GetBytes (_subIndices.Length));
            foreach (var si in _subIndices)
            {
                bytes.AddRange (BitConverter.GetBytes (si));
            }
        }

        bytes.AddRange (BitConverter.GetBytes (Data.Count));
        foreach (var d in Data)
        {
            SerializeData (d, bytes);
        }
    }
    public void DeserializeFromBinary (byte[] bytes, int pos)
    {
        // The version byte is skipped without being checked.
        _ = bytes[pos++]; // version number
        if (bytes[pos++] == 1)
        {
            var N = BitConverter.ToInt32 (bytes, pos);
            pos += 4;
            // Computed in long so a large N cannot overflow; for example, 0x40000000 * 4 would
            // wrap as an int.
            if (N < 0 || (long) N * 4 > bytes.Length - pos)
            {
                throw new ArgumentOutOfRangeException (nameof (bytes));
            }

            // Assigns the field directly and so skips the setter's RequestUpdate;
            // ClearAllInstances below bumps the version, so sub-indices and data upload together.
            _subIndices = new int[N];
            for (var i = 0; i < N; ++i)
            {
                _subIndices[i] = BitConverter.ToInt32 (bytes, pos);
                pos += 4;
            }
        } else
        {
            _subIndices = null;
        }

        var count = BitConverter.ToInt32 (bytes, pos);
        pos += 4;
        var size = GetDataSize ();
        if (count < 0 || (long) count * size > bytes.Length - pos)
        {
            throw new ArgumentOutOfRangeException (nameof (bytes));
        }

        var data = new TData[count];
        for (var i = 0; i < count; ++i)
        {
            // Items are read at a fixed stride of GetDataSize, whatever DeserializeData actually
            // consumes.
            data[i] = DeserializeData (bytes, pos);
            pos += size;
        }

        ClearAllInstances ();
        AddInstances (data);
    }
    #endregion
    #region Text

    public abstract string GetTypeString ();
    public abstract void DeserializeFromText (string s);
    #endregion
    #region Hovering

    public IReadOnlyList<object>? InstanceMap { get; set; }
    /// <summary>
    /// Maps the primitive under the cursor to an InstanceMap entry and formats it with
    /// InstanceInformation. Returns null if the delegate, the map or a hit is missing, or if an
    /// index falls out of range.
    /// </summary>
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

        var primitiveID = result.PrimitiveID;
        if (primitiveID < 0)
        {
            return null;
        }

        var si = _subIndices;
        if (si == null)
        {
            if (primitiveID >= _data.Count)
            {
                return null;
            }
        } else
        {
            // Turns a primitive number into the position of its first index. Triangle 4 maps to
            // si[12]; every non-triangle mode multiplies by 2.
            primitiveID *= UseTriangles () ? 3 : 2;
            if (primitiveID >= si.Length)
            {
                return null;
            }

            primitiveID = si[primitiveID];
        }

        return primitiveID < map.Count ? ii (map.ElementAt (primitiveID)) : null;
    }
    #endregion
    #region Sub Indices

    public int[]? SubIndices
    {
        // Setting this requests an update, so a new sub-index buffer is uploaded on the next
        // render.
        get => _subIndices;
        set
        {
            _subIndices = value;
            RequestUpdate ();
        }
    }
    private int[]? _subIndices;
    private DX_Buffer_Index? _subIndexBuffer;
    private void SetSubIndexBufferSafe (DX_Buffer_Index? set)
    {
        Interlocked.Exchange (ref _subIndexBuffer, set)?.Dispose ();
    }
    #endregion
}
