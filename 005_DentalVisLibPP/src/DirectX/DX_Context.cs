/*
 * Wraps one Direct3D 11 device context, immediate or deferred, and serialises every call on it
 * through Lock so several threads can share it. Callers bind shaders, resources and states, draw
 * or dispatch, and copy data to and from GPU resources through CPU maps. Render-target and
 * output-merger UAV bindings are kept in slot lists, because D3D11 replaces the whole
 * output-merger set on each bind, so SetTargets rebuilds it from _rtvs, _uavsStd and _dsv. A
 * deferred context only records commands; Sync turns them into a command list, runs it on the
 * device's immediate context (Device.IC), and can block until the GPU has finished.
 */
using Dental.Utils.Graphics;
using Dental.VisLibPP.DirectX.Buffers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Vortice.D3DCompiler;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Dental.VisLibPP.DirectX
{
    public partial class DX_Context
    {
        /// <summary>
        /// Fixed at construction from the context type; decides whether Sync or SyncDevice does any
        /// work.
        /// </summary>
        private readonly bool _isDeferred;
        /// <summary>
        /// Render-target bindings in insertion order, not slot order; GenerateRTVArray places them
        /// by Slot.
        /// </summary>
        private readonly List<InternalGPUSlotBinding<ID3D11RenderTargetView>> _rtvs = [];
        /// <summary>
        /// Compute-stage UAV bindings, kept apart from _uavsStd because the compute stage and the
        /// output merger bind UAVs separately.
        /// </summary>
        private readonly List<InternalGPUSlotBinding<ID3D11UnorderedAccessView>> _uavsCompute = [];
        /// <summary>
        /// Output-merger UAV bindings; the lowest Slot becomes the start slot passed by SetTargets.
        /// </summary>
        private readonly List<InternalGPUSlotBinding<ID3D11UnorderedAccessView>> _uavsStd = [];
        /// <summary>
        /// UAVs whose hidden counter should restart at 0 the next time SetTargets binds them;
        /// emptied after every draw.
        /// </summary>
        private readonly HashSet<ID3D11UnorderedAccessView> _uavsToClean = [];

        public readonly DX_Device Device;
        /// <summary>
        /// Guards _context and all binding lists; internal so Sync on a deferred context can take
        /// the immediate context's lock.
        /// </summary>
        internal readonly object Lock = new();
        private readonly StringBuilder _log = new();

        private ID3D11DeviceContext _context;
        private ID3D11DepthStencilView _dsv;
        /// <summary>
        /// Separate from Lock and used only by ApplyLock and ReleaseLock, so holding it does not
        /// block the wrapped calls.
        /// </summary>
        private readonly Mutex _m = new();

        /// <summary>
        /// True while a non-null rasterizer state was last set through SetStates or SetState.
        /// </summary>
        private bool _hasRasterizerState;
        /// <summary>
        /// Event query used to wait for the GPU; created only for an immediate context, so
        /// SyncDeviceCore must run on one.
        /// </summary>
        private ID3D11Query _sync;

        #region Init
        public DX_Context(DX_Device device, ID3D11DeviceContext context)
        {
            lock (Lock)
            {
                Device = device;
                _context = context;
                _isDeferred = _context.ContextType == DeviceContextType.Deferred;
            }
            // Deferred contexts get no query, because they never wait themselves; Sync delegates
            // the wait to Device.IC.
            if (!IsDeferred) _sync = Device.Device!.CreateQuery(new()
            {
                MiscFlags = QueryFlags.None,
                QueryType = QueryType.Event,
            });
        }
        /// <summary>
        /// Reports false once Dispose has set _context to null, whatever the context type was.
        /// </summary>
        public bool IsDeferred
        {
            get
            {
                lock (Lock)
                {
                    if (_context is null) return false;
                    else return _isDeferred;
                }
            }
        }
        public bool HasRasterizerState
        {
            get
            {
                lock (Lock)
                {
                    if (_context is null) return false;
                    else return _hasRasterizerState;
                }
            }
        }

        /// <summary>
        /// Releases the query, removes the rasterizer, blend and depth-stencil states from the
        /// context, then disposes the context. Afterwards _context is null and the other members
        /// expect a live context.
        /// </summary>
        public void Dispose()
        {
            lock (Lock)
            {
                _sync?.Dispose();
                _sync = null;
                if (_context is not null)
                {
                    _context.RSGetState()?.Dispose();
                    _context.RSSetState(null);
                    _hasRasterizerState = false;
                    _context.OMGetBlendState()?.Dispose();
                    _context.OMSetBlendState(null);
                    // The stencil reference value returned alongside the state is not needed here.
                    _context.OMGetDepthStencilState(out ID3D11DepthStencilState? dss, out uint _);
                    dss?.Dispose();
                    _context.OMSetDepthStencilState(null);
                    _context.Dispose();
                }
                _context = null;
            }
        }
        #endregion

        #region Shared
        public void SetBlendState(ID3D11BlendState blendState)
        {
            lock (Lock)
            {
                _context.OMSetBlendState(blendState);
            }
        }
        /// <summary>
        /// Parameters are source then destination, while D3D11's CopyResource takes destination
        /// first, hence the swapped call.
        /// </summary>
        internal void CopyResource(ID3D11Resource src, ID3D11Resource dst)
        {
            lock (Lock)
            {
                _context.CopyResource(dst, src);
            }
        }
        /// <summary>
        /// Resolves only subresource 0, the first mip of the first array slice, into subresource 0
        /// of dst.
        /// </summary>
        internal void ResolveResource(ID3D11Resource src, ID3D11Resource dst, Format format)
        {
            lock (Lock)
            {
                _context.ResolveSubresource(dst, 0, src, 0, format);
            }
        }
        #endregion
        #region Buffer
        /// <summary>
        /// Views the array's elements as raw bytes and writes every one of them, so dst must hold
        /// at least src.Length times the element size bytes.
        /// </summary>
        internal void MapWriteAndUnmap<T>(ID3D11Buffer dst, T[] src) where T : unmanaged
        {
            lock (Lock)
            {
                Span<byte> srcSpan = MemoryMarshal.AsBytes(src.AsSpan());
                WriteCore(srcSpan, dst);
            }
        }
        /// <summary>
        /// count is a byte count, not an element count; it is cast to int for the span length.
        /// </summary>
        internal unsafe void MapWriteAndUnmapUnsafe(ID3D11Buffer dst, nint src, long count)
        {
            lock (Lock)
            {
                Span<byte> srcSpan = new((void*)src, (int)count);
                WriteCore(srcSpan, dst);
            }
        }
        /// <summary>
        /// WriteDiscard needs a buffer created for CPU writes with dynamic usage. It also discards
        /// the earlier contents, so only the first srcSpan.Length bytes are defined after the copy.
        /// </summary>
        private void WriteCore(Span<byte> srcSpan, ID3D11Buffer dst)
        {
            MappedSubresource mapped = _context.Map(dst, 0, MapMode.WriteDiscard, 0);
            Span<byte> dstSpan = mapped.AsSpan(srcSpan.Length);
            srcSpan.CopyTo(dstSpan);
            _context.Unmap(dst, 0);
        }
        #endregion
        #region Tex
        internal void MapWriteAndUnmap<T>(ID3D11Texture1D dst, int w, T[] src) where T : unmanaged
        {
            lock (Lock)
            {
                WriteCore(src, dst, w, 1, 1);
            }
        }
        internal void MapWriteAndUnmap<T>(ID3D11Texture2D dst, int w, int h, T[] src) where T : unmanaged
        {
            lock (Lock)
            {
                WriteCore(src, dst, w, h, 1);
            }
        }
        internal void MapWriteAndUnmap<T>(ID3D11Texture3D dst, int w, int h, int s, T[] src) where T : unmanaged
        {
            lock (Lock)
            {
                WriteCore(src, dst, w, h, s);
            }
        }
        /// <summary>
        /// Copies w*h*s elements into a mapped texture while honouring the driver's row and slice
        /// pitch. The 1D and 2D overloads pass 1 for the missing dimensions. Example: w=3 float
        /// elements give elementsPerRow=12 bytes; if RowPitch is 16, rowEndPadding=4 and the
        /// row-by-row path runs.
        /// </summary>
        private void WriteCore<T>(T[] src, ID3D11Resource dst, int w, int h, int s) where T : unmanaged
        {
            MappedSubresource mapped = _context.Map(dst, 0, MapMode.WriteDiscard, 0);
            int size = w * h * s;
            int rowPitch = (int)mapped.RowPitch;
            int depthPitch = (int)mapped.DepthPitch;
            // Despite its name this is a byte count per row: width times element size.
            int elementsPerRow = w * SizeOfUtils.SizeOf<T>();
            int rowEndPadding = rowPitch - elementsPerRow;
            int depthEndPadding = depthPitch - (h * rowPitch);
            // Only when rows and slices are tightly packed can the whole block be copied as one
            // typed span.
            if ((rowEndPadding == 0) && (depthEndPadding == 0))
            {
                src.AsSpan(0, size).CopyTo(mapped.AsSpan<T>(size));
            }
            else
            {
                Span<byte> srcSpan = MemoryMarshal.AsBytes(src.AsSpan());
                Span<byte> dstSpan = mapped.AsSpan(depthPitch * s);
                int srcIndex = 0;
                int dstIndex = 0;
                // Source rows are packed, so srcIndex grows by the row size, while dstIndex jumps
                // a full RowPitch and then skips the slice tail after each slice.
                for (int i = 0; s > i; i++)
                {
                    for (int j = 0; h > j; j++)
                    {
                        srcSpan.Slice(srcIndex, elementsPerRow).CopyTo(dstSpan.Slice(dstIndex, elementsPerRow));
                        srcIndex += elementsPerRow;
                        dstIndex += rowPitch;
                    }
                    dstIndex += depthEndPadding;
                }
            }
            _context.Unmap(dst, 0);
        }
        /// <summary>
        /// Copies size*elemSize bytes from a buffer mapped for reading. The buffer must allow CPU
        /// reads, and dst must hold at least that many bytes.
        /// </summary>
        private void ReadCore<T>(ID3D11Buffer src, T[] dst, int size, int elemSize) where T : unmanaged
        {
            MappedSubresource mapped = _context.Map(src, 0, MapMode.Read, 0);
            Span<byte> srcSpan = mapped.AsSpan(size * elemSize);
            Span<byte> dstSpan = MemoryMarshal.AsBytes(dst.AsSpan());
            srcSpan.CopyTo(dstSpan);
            _context.Unmap(src, 0);
        }
        /// <summary>
        /// Uses the texture ReadCore overload with a single slice; dst must hold w*h elements.
        /// </summary>
        internal void MapReadAndUnmapWOCopy<T>(ID3D11Texture2D src, int w, int h, T[] dst) where T : unmanaged
        {
            lock (Lock)
            {
                ReadCore(src, dst, w, h, 1);
            }
        }
        /// <summary>
        /// Mirror of the texture WriteCore. Here the mapped side carries the padding, so srcIndex
        /// steps by RowPitch and the slice tail, while dstIndex steps by the packed row size.
        /// Mapping for Read needs a resource with CPU read access.
        /// </summary>
        private void ReadCore<T>(ID3D11Resource src, T[] dst, int w, int h, int s) where T : unmanaged
        {
            MappedSubresource mapped = _context.Map(src, 0, MapMode.Read, 0);
            int size = w * h * s;
            int rowPitch = (int)mapped.RowPitch;
            int depthPitch = (int)mapped.DepthPitch;
            int elementsPerRow = w * SizeOfUtils.SizeOf<T>();
            int rowEndPadding = rowPitch - elementsPerRow;
            int depthEndPadding = depthPitch - (h * rowPitch);
            if ((rowEndPadding == 0) && (depthEndPadding == 0))
            {
                mapped.AsSpan<T>(size).CopyTo(dst);
            }
            else
            {
                Span<byte> srcSpan = mapped.AsSpan(depthPitch * s);
                Span<byte> dstSpan = MemoryMarshal.AsBytes(dst.AsSpan());
                int srcIndex = 0;
                int dstIndex = 0;
                for (int i = 0; s > i; i++)
                {
                    for (int j = 0; h > j; j++)
                    {
                        srcSpan.Slice(srcIndex, elementsPerRow).CopyTo(dstSpan.Slice(dstIndex, elementsPerRow));
                        srcIndex += rowPitch;
                        dstIndex += elementsPerRow;
                    }
                    srcIndex += depthEndPadding;
                }
            }
            _context.Unmap(src, 0);
        }
        #endregion
        #region Pipeline
        public void SetViewport(Viewport viewport)
        {
            lock (Lock)
            {
                _context.RSSetViewport(viewport);
            }
        }
        /// <summary>
        /// Marks the UAV for a counter reset and rebinds the output merger. GenerateUAVStarts then
        /// passes 0 for its slot if it is in _uavsStd; otherwise the mark has no effect before the
        /// next draw clears it.
        /// </summary>
        internal void StartUAVFromZero(ID3D11UnorderedAccessView uav)
        {
            lock (Lock)
            {
                _uavsToClean.Add(uav);
                SetTargets();
            }
        }
        /// <summary>
        /// Binding at compute slot 0 with initial count 0 resets the UAV's hidden counter. The slot
        /// is left unbound afterwards whatever _uavsCompute holds for slot 0.
        /// </summary>
        internal void StartUAVFromZeroX(ID3D11UnorderedAccessView uav)
        {
            lock (Lock)
            {
                _context.CSSetUnorderedAccessView(0, uav, 0);
                _context.CSSetUnorderedAccessView(0, null, 0);
            }
        }
        /// <summary>
        /// Binds the same view at the same slot in all six shader stages; the sampler and
        /// constant-buffer setters below do likewise.
        /// </summary>
        internal void SetSRV(ID3D11ShaderResourceView srv, int slot)
        {
            lock (Lock)
            {
                _context.VSSetShaderResource((uint)slot, srv);
                _context.HSSetShaderResource((uint)slot, srv);
                _context.DSSetShaderResource((uint)slot, srv);
                _context.GSSetShaderResource((uint)slot, srv);
                _context.PSSetShaderResource((uint)slot, srv);
                _context.CSSetShaderResource((uint)slot, srv);
            }
        }
        /// <summary>
        /// Records the change in the list for the chosen stage, then rebinds. Passing null removes
        /// that slot's binding.
        /// </summary>
        internal void SetUAV(ID3D11UnorderedAccessView? uav, int slot, bool isComputeShader)
        {
            lock (Lock)
            {
                if (isComputeShader)
                {
                    _uavsCompute.RemoveAll(bind => bind.Slot == slot);
                    if (uav is not null) _uavsCompute.Add(new(uav, slot));

                    // With no compute bindings left, only the requested slot is touched, with an
                    // initial count of -1, which keeps the existing counter.
                    int minSlot =
                        _uavsCompute.Count == 0 ? -1
                        : _uavsCompute.Min(bind => bind.Slot);
                    if (-1 == minSlot) _context.CSSetUnorderedAccessView((uint)slot, uav, unchecked((uint)-1));
                    else
                    {
                        // When a slot is removed it may fall outside the contiguous range rebuilt
                        // below, so it is cleared on its own first.
                        if (uav == null) _context.CSSetUnorderedAccessViews((uint)slot, [new ID3D11UnorderedAccessView(0)]);
                        // Covers every slot from the lowest to the highest binding; gaps get views
                        // wrapping a zero pointer, i.e. nothing bound. Example: bindings at slots
                        // 1 and 3 give [v1, empty, v3] bound from slot 1.
                        ID3D11UnorderedAccessView[] uavViews = new ID3D11UnorderedAccessView[_uavsCompute.Max(bind => bind.Slot) - minSlot + 1];
                        for (int i = 0; i < uavViews.Length; i++) uavViews[i] = new(0);
                        foreach (InternalGPUSlotBinding<ID3D11UnorderedAccessView> bind in _uavsCompute) uavViews[bind.Slot - minSlot] = bind.Resource ?? new ID3D11UnorderedAccessView(0);
                        _context.CSSetUnorderedAccessViews((uint)minSlot, uavViews);
                    }
                }
                else
                {
                    _uavsStd.RemoveAll(bind => bind.Slot == slot);
                    if (uav is not null) _uavsStd.Add(new(uav, slot));
                    SetTargets(uavSlot: slot);
                }
            }
        }
        /// <summary>
        /// -1 means no output-merger UAV is bound; SetTargets then uses the render-target-only
        /// call.
        /// </summary>
        private int FirstUAV => _uavsStd.Count == 0 ? -1 : _uavsStd.Min(bind => bind.Slot);
        /// <summary>
        /// Builds the contiguous UAV array starting at FirstUAV. slot widens it upward so a slot
        /// just cleared above the highest binding is still sent, as empty. Example: bindings {2,5}
        /// and slot 7 give length 6, covering slots 2 to 7.
        /// </summary>
        private ID3D11UnorderedAccessView[] GenerateUAVArray(int slot = -1)
        {
            int firstUAV = FirstUAV;
            if (-1 == firstUAV)
            {
                if (-1 == slot) return [];
                else return [new ID3D11UnorderedAccessView(0)];
            }
            ID3D11UnorderedAccessView[] uavViews = new ID3D11UnorderedAccessView[Math.Max(_uavsStd.Max(bind => bind.Slot), slot) - firstUAV + 1];
            for (int i = 0; i < uavViews.Length; i++) uavViews[i] = new(0);
            foreach (var bind in _uavsStd) uavViews[bind.Slot - firstUAV] = bind.Resource ?? new ID3D11UnorderedAccessView(0);
            return uavViews;
        }
        /// <summary>
        /// Builds the initial counts that match GenerateUAVArray element by element: -1, which
        /// becomes 0xFFFFFFFF after the unchecked cast in SetTargets and keeps the counter, or 0
        /// for UAVs in _uavsToClean.
        /// </summary>
        private int[] GenerateUAVStarts(int slot = -1)
        {
            int firstUAV = FirstUAV;
            if (-1 == firstUAV)
            {
                if (-1 == slot) return [];
                else return new int[1];
            }
            int max = Math.Max(_uavsStd.Max(bind => bind.Slot), slot) - firstUAV + 1;
            int[] uavViews = new int[max];
            for (int i = 0; i < max; i++) uavViews[i] = -1;
            // Compares by reference, so a UAV resets only if the same view object was passed to
            // StartUAVFromZero and SetUAV.
            foreach (var uav in _uavsToClean) foreach (var bind in _uavsStd) if (bind.Resource == uav) uavViews[bind.Slot - firstUAV] = 0;
            return uavViews;
        }
        internal void SetSampler(ID3D11SamplerState sampler, int slot)
        {
            lock (Lock)
            {
                _context.VSSetSampler((uint)slot, sampler);
                _context.HSSetSampler((uint)slot, sampler);
                _context.DSSetSampler((uint)slot, sampler);
                _context.GSSetSampler((uint)slot, sampler);
                _context.PSSetSampler((uint)slot, sampler);
                _context.CSSetSampler((uint)slot, sampler);
            }
        }
        internal void SetConstantBuffer(ID3D11Buffer buffer, int slot)
        {
            lock (Lock)
            {
                _context.VSSetConstantBuffer((uint)slot, buffer);
                _context.HSSetConstantBuffer((uint)slot, buffer);
                _context.DSSetConstantBuffer((uint)slot, buffer);
                _context.GSSetConstantBuffer((uint)slot, buffer);
                _context.PSSetConstantBuffer((uint)slot, buffer);
                _context.CSSetConstantBuffer((uint)slot, buffer);
            }
        }
        internal void SetVertexShader(ID3D11VertexShader shader)
        {
            lock (Lock)
            {
                _context.VSSetShader(shader);
            }
        }
        internal void SetHullShader(ID3D11HullShader shader)
        {
            lock (Lock)
            {
                _context.HSSetShader(shader);
            }
        }
        internal void SetDomainShader(ID3D11DomainShader shader)
        {
            lock (Lock)
            {
                _context.DSSetShader(shader);
            }
        }
        internal void SetGeometryShader(ID3D11GeometryShader shader)
        {
            lock (Lock)
            {
                _context.GSSetShader(shader);
            }
        }
        internal void SetPixelShader(ID3D11PixelShader shader)
        {
            lock (Lock)
            {
                _context.PSSetShader(shader);
            }
        }
        internal void SetComputeShader(ID3D11ComputeShader shader)
        {
            lock (Lock)
            {
                _context.CSSetShader(shader);
            }
        }
        internal void Dispatch(int x, int y, int z)
        {
            lock (Lock)
            {
                _context.Dispatch((uint)x, (uint)y, (uint)z);
            }
        }
        internal void ClearUAV(ID3D11UnorderedAccessView uav, Int4 values)
        {
            lock (Lock)
            {
                if (uav is not null) _context.ClearUnorderedAccessView(uav, values);
            }
        }
        internal void ClearUAV(ID3D11UnorderedAccessView uav, System.Numerics.Vector4 values)
        {
            lock (Lock)
            {
                if (uav is not null) _context.ClearUnorderedAccessView(uav, values);
            }
        }
        internal void ClearUAV_RTV(ID3D11UnorderedAccessView uav, ID3D11RenderTargetView rtv, System.Numerics.Vector4 values)
        {
            lock (Lock)
            {
                if (uav is not null) _context.ClearUnorderedAccessView(uav, values);
                if (rtv is not null) _context.ClearRenderTargetView(rtv, new(values.X, values.Y, values.Z, values.W));
            }
        }
        /// <summary>
        /// Only deferred contexts do work here. The command list is built under this context's
        /// lock, which is released before Device.IC's lock is taken, so the two locks are never
        /// held together.
        /// </summary>
        internal void Sync(bool syncDevice = true)
        {
            if (!IsDeferred) return;
            ID3D11CommandList list;
            lock (Lock)
            {
                // With false, D3D11 resets the deferred context's state after recording, but
                // _rtvs, _uavsStd and _dsv still list the old bindings until the next SetTargets.
                list = _context.FinishCommandList(false);
                // The logged text is discarded; this is the only place the log is emptied.
                _ = _log.ToString();
                _log.Length = 0;
            }
            lock (Device.IC.Lock)
            {
                // false here leaves the immediate context with default state after the list runs,
                // not the state it had before.
                Device.IC._context.ExecuteCommandList(list, false);
                if (syncDevice) Device.IC.SyncDeviceCore();
            }
            list.Dispose();
        }
        internal void SyncDevice()
        {
            if (IsDeferred) return;
            lock (Lock) SyncDeviceCore();
        }
        /// <summary>
        /// Flushes the queued commands, ends the event query, then spins on the calling thread
        /// while holding Lock until the GPU has reached the query, i.e. finished all earlier work.
        /// </summary>
        private void SyncDeviceCore()
        {
            _context.Flush();
            _context.End(_sync);
            do
            {

            } while (!_context.IsDataAvailable(_sync));
        }
        /// <summary>
        /// Each draw binds the vertex buffer at slot 0 with its element size as stride and offset
        /// 0, then clears _uavsToClean so counter resets apply only up to the first draw after
        /// StartUAVFromZero.
        /// </summary>
        internal void DrawPoints<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetPrimitiveTopology(PrimitiveTopology.PointList);
                _context.Draw((uint)vertexBuffer.Count, 0);
                _uavsToClean.Clear();
            }
        }
        /// <summary>
        /// LineList pairs vertices 0-1, 2-3 and so on, whereas DrawLines uses LineStrip and joins
        /// every consecutive vertex.
        /// </summary>
        internal void DrawSplitLines<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetPrimitiveTopology(PrimitiveTopology.LineList);
                _context.Draw((uint)vertexBuffer.Count, 0);
                _uavsToClean.Clear();
            }
        }
        internal void DrawLines<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetPrimitiveTopology(PrimitiveTopology.LineStrip);
                _context.Draw((uint)vertexBuffer.Count, 0);
                _uavsToClean.Clear();
            }
        }
        /// <summary>
        /// Indices are read as 32-bit unsigned integers, and the index count, not the vertex count,
        /// drives the draw.
        /// </summary>
        internal void DrawIndexedLines<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer, DX_Buffer_Index indexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetIndexBuffer(indexBuffer.ExtBuffer, Format.R32_UInt, 0);
                _context.IASetPrimitiveTopology(PrimitiveTopology.LineList);
                _context.DrawIndexed((uint)indexBuffer.Count, 0, 0);
                _uavsToClean.Clear();
            }
        }
        internal void DrawTriangles<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetPrimitiveTopology(PrimitiveTopology.TriangleList);
                _context.Draw((uint)vertexBuffer.Count, 0);
                _uavsToClean.Clear();
            }
        }
        /// <summary>
        /// Per-vertex data goes to input slot 0 and per-instance data to slot 1, so the layout must
        /// declare both slots with the matching classification.
        /// </summary>
        internal void DrawInstancedTriangles<TVertex, TInstance>(ID3D11InputLayout vertexInstanceLayout, DX_Buffer_Vertex<TVertex> vertexBuffer, DX_Buffer_Vertex<TInstance> instanceBuffer)
            where TVertex : unmanaged
            where TInstance : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexInstanceLayout);
                _context.IASetVertexBuffers(0,
                [
                    vertexBuffer.ExtBuffer,
                    instanceBuffer.ExtBuffer
                ],
                [
                    vertexBuffer.SizeOfInstance,
                    instanceBuffer.SizeOfInstance
                ], [0, 0]);
                _context.IASetPrimitiveTopology(PrimitiveTopology.TriangleList);
                _context.DrawInstanced((uint)vertexBuffer.Count, (uint)instanceBuffer.Count, 0, 0);
                _uavsToClean.Clear();
            }
        }
        internal void DrawIndexedTriangles<T>(ID3D11InputLayout vertexLayout, DX_Buffer_Vertex<T> vertexBuffer, DX_Buffer_Index indexBuffer) where T : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexLayout);
                _context.IASetVertexBuffers(0, [vertexBuffer.ExtBuffer], [vertexBuffer.SizeOfInstance], [0]);
                _context.IASetIndexBuffer(indexBuffer.ExtBuffer, Format.R32_UInt, 0);
                _context.IASetPrimitiveTopology(PrimitiveTopology.TriangleList);
                _context.DrawIndexed((uint)indexBuffer.Count, 0, 0);
                _uavsToClean.Clear();
            }
        }
        internal void DrawIndexedInstancedTriangles<TVertex, TInstance>(ID3D11InputLayout vertexInstanceLayout, DX_Buffer_Vertex<TVertex> vertexBuffer, DX_Buffer_Index indexBuffer, DX_Buffer_Vertex<TInstance> instanceBuffer)
            where TVertex : unmanaged
            where TInstance : unmanaged
        {
            lock (Lock)
            {
                _context.IASetInputLayout(vertexInstanceLayout);
                _context.IASetVertexBuffers(0,
                [
                    vertexBuffer.ExtBuffer,
                    instanceBuffer.ExtBuffer
                ],
                [
                    vertexBuffer.SizeOfInstance,
                    instanceBuffer.SizeOfInstance
                ], [0, 0]);
                _context.IASetIndexBuffer(indexBuffer.ExtBuffer, Format.R32_UInt, 0);
                _context.IASetPrimitiveTopology(PrimitiveTopology.TriangleList);
                _context.DrawIndexedInstanced((uint)indexBuffer.Count, (uint)instanceBuffer.Count, 0, 0, 0);
                _uavsToClean.Clear();
            }
        }
        /// <summary>
        /// sizeInBytes is passed in the row-pitch position of the update.
        /// </summary>
        internal void UpdateSubresource<T>(T[] src, ID3D11Buffer dst, int sizeInBytes) where T : unmanaged
        {
            lock (Lock)
            {
                _context.UpdateSubresource(src, dst, 0, (uint)sizeInBytes);
            }
        }
        /// <summary>
        /// Row and depth pitch are both the byte width of one row, since a 1D texture has a single
        /// row and slice.
        /// </summary>
        internal void UpdateSubresource<T>(T[] src, ID3D11Texture1D dst, int w) where T : unmanaged
        {
            lock (Lock)
            {
                _context.UpdateSubresource(src, dst, 0, (uint)(w * SizeOfUtils.SizeOf<T>()), (uint)(w * SizeOfUtils.SizeOf<T>()));
            }
        }
        /// <summary>
        /// Pitches describe a tightly packed source: w elements per row and w*h per slice.
        /// </summary>
        internal void UpdateSubresource<T>(T[] src, ID3D11Texture2D dst, int w, int h) where T : unmanaged
        {
            lock (Lock)
            {
                _context.UpdateSubresource(src, dst, 0, (uint)(w * SizeOfUtils.SizeOf<T>()), (uint)(h * w * SizeOfUtils.SizeOf<T>()));
            }
        }
        /// <summary>
        /// The depth pitch is one packed w*h slice; how many slices are read follows from the
        /// texture itself.
        /// </summary>
        internal void UpdateSubresource<T>(T[] src, ID3D11Texture3D dst, int w, int h) where T : unmanaged
        {
            lock (Lock)
            {
                _context.UpdateSubresource(src, dst, 0, (uint)(w * SizeOfUtils.SizeOf<T>()), (uint)(h * w * SizeOfUtils.SizeOf<T>()));
            }
        }
        /// <summary>
        /// Writes the UAV's hidden counter, a 32-bit value, to byte offset 0 of dst.
        /// </summary>
        internal void CopyCountTo(ID3D11UnorderedAccessView src, ID3D11Buffer dst)
        {
            lock (Lock)
            {
                _context.CopyStructureCount(dst, 0, src);
            }
        }
        /// <summary>
        /// Only the flagged part is cleared; the stencil argument 0 is ignored here, as depth is in
        /// the stencil-only overload.
        /// </summary>
        internal void ClearDSV(ID3D11DepthStencilView dsv, float depth)
        {
            lock (Lock)
            {
                _context.ClearDepthStencilView(dsv, DepthStencilClearFlags.Depth, depth, 0);
            }
        }
        internal void ClearDSV(ID3D11DepthStencilView dsv, byte stencil)
        {
            lock (Lock)
            {
                _context.ClearDepthStencilView(dsv, DepthStencilClearFlags.Stencil, 0, stencil);
            }
        }
        internal void ClearDSV(ID3D11DepthStencilView dsv, float depth, byte stencil)
        {
            lock (Lock)
            {
                _context.ClearDepthStencilView(dsv, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, depth, stencil);
            }
        }
        /// <summary>
        /// Replaces or removes the binding for slot. When no binding exists, the entry is appended
        /// even if rtv is null, and GenerateRTVArray turns that null into an empty view.
        /// </summary>
        private void UpdateRTVList(ID3D11RenderTargetView rtv, int slot)
        {
            lock (Lock)
            {
                for (int i = 0; i < _rtvs.Count; i++)
                {
                    if (_rtvs[i].Slot == slot)
                    {
                        if (rtv is null) _rtvs.RemoveAt(i);
                        else _rtvs[i] = new(rtv, slot);
                        return;
                    }
                }
                _rtvs.Add(new(rtv, slot));
            }
        }
        internal void SetRTV(int slot, ID3D11RenderTargetView rtv = null)
        {
            lock (Lock)
            {
                UpdateRTVList(rtv, slot);
                SetTargets(rtvSlot: slot);
            }
        }
        /// <summary>
        /// Length is the highest stored slot, 0 or slot, plus one, so at least one element is sent
        /// and a slot being cleared is still covered. Example: bindings at 0 and 2 give [r0, empty,
        /// r2].
        /// </summary>
        private ID3D11RenderTargetView[] GenerateRTVArray(int slot = -1)
        {
            lock (Lock)
            {
                ID3D11RenderTargetView[] rtvs = new ID3D11RenderTargetView[_rtvs.Select(r => r.Slot).Concat([0, slot]).Max() + 1];
                for (int i = 0; i < rtvs.Length; i++) rtvs[i] = new(0);
                foreach (var bind in _rtvs) rtvs[bind.Slot] = bind.Resource ?? new ID3D11RenderTargetView(0);
                return rtvs;
            }
        }
        internal void SetDSV(ID3D11DepthStencilView dsv = null)
        {
            lock (Lock)
            {
                _dsv = dsv;
                SetTargets();
            }
        }
        /// <summary>
        /// Both D3D11 output-merger calls replace all render targets and UAVs at once, so each
        /// change rebuilds the full set from the lists and _dsv.
        /// </summary>
        private void SetTargets(int rtvSlot = -1, int uavSlot = -1)
        {
            lock (Lock)
            {
                int firstUAV = FirstUAV;
                if (-1 == firstUAV)
                {
                    _context.OMSetRenderTargets(GenerateRTVArray(rtvSlot), _dsv);
                    return;
                }
                _context.OMSetRenderTargetsAndUnorderedAccessViews(GenerateRTVArray(rtvSlot), _dsv, (uint)firstUAV, GenerateUAVArray(uavSlot), Array.ConvertAll(GenerateUAVStarts(uavSlot), start => unchecked((uint)start)));
            }
        }
        /// <summary>
        /// A null rasterizer state restores the D3D11 default and sets HasRasterizerState to false.
        /// </summary>
        public void SetStates(ID3D11RasterizerState rs, ID3D11DepthStencilState dss)
        {
            lock (Lock)
            {
                _hasRasterizerState = rs is not null;
                _context.RSSetState(rs);
                _context.OMSetDepthStencilState(dss);
            }
        }
        public void SetState(ID3D11DepthStencilState dss)
        {
            lock (Lock)
            {
                _context.OMSetDepthStencilState(dss);
            }
        }
        /// <summary>
        /// Returns whatever depth-stencil state is currently bound, which may be null.
        /// </summary>
        public ID3D11DepthStencilState GetDSState()
        {
            lock (Lock)
            {
                _context.OMGetDepthStencilState(out ID3D11DepthStencilState? dss, out _);
                return dss;
            }
        }
        public void SetState(ID3D11RasterizerState rs)
        {
            lock (Lock)
            {
                _hasRasterizerState = rs is not null;
                _context.RSSetState(rs);
            }
        }
        internal void GenerateMips(ID3D11ShaderResourceView srv)
        {
            lock (Lock)
            {
                _context.GenerateMips(srv);
            }
        }
        /// <summary>
        /// Opens src on the same device through its shared DXGI handle, then flushes so pending
        /// work on src is submitted before the other side uses it. The raw context is returned for
        /// use outside Lock.
        /// </summary>
        internal ID3D11DeviceContext ShareWith(ID3D11Texture2D src, out IDXGIResource interop, out ID3D11Texture2D dst)
        {
            lock (Lock)
            {
                interop = src.QueryInterface<IDXGIResource>();
                dst = _context.Device.OpenSharedResource<ID3D11Texture2D>(interop.SharedHandle);
                _context.Flush();
                return _context;
            }
        }
        /// <summary>
        /// Converts the rectangle's x, y, width and height into the context's integer rectangle.
        /// </summary>
        public void SetScissorsRegion(Rectangle r)
        {
            lock (Lock)
            {
                _context.RSSetScissorRect(new RectI(r.X, r.Y, r.Width, r.Height));
            }
        }
        /// <summary>
        /// Sync interval 0 presents at once without waiting for vertical blank; a null swap chain
        /// is ignored.
        /// </summary>
        public void Present(IDXGISwapChain1 swapchain)
        {
            lock (Lock)
            {
                if (swapchain is null) return;
                swapchain.Present(0);
            }
        }
        #endregion

        /// <summary>
        /// Entries are space-separated and only discarded by Sync.
        /// </summary>
        public void LogEvent(string evt)
        {
            lock (Lock)
            {
                _log.Append(evt).Append(' ');
            }
        }

        /// <summary>
        /// A Mutex is owned by a thread, so ReleaseLock must be called from the thread that called
        /// ApplyLock.
        /// </summary>
        public void ApplyLock()
        {
            _m.WaitOne();
        }

        public void ReleaseLock()
        {
            _m.ReleaseMutex();
        }

        /// <summary>
        /// Rejects a null session, a disposed one, or one bound to a different context; the last
        /// case throws ArrayTypeMismatchException.
        /// </summary>
        public void CheckSession(DX_Session ses)
        {
            if (ses is null) throw new ArgumentNullException(nameof(ses));
            if (ses.Disposed) throw new ObjectDisposedException(nameof(ses));
            if (ses.Context != this) throw new ArrayTypeMismatchException();
        }

        /// <summary>
        /// Immutable slot and resource pair; list entries are replaced, never changed in place.
        /// </summary>
        private readonly struct InternalGPUSlotBinding<T>(T resource, int slot)
        {
            public readonly T Resource = resource;
            public readonly int Slot = slot;
        }
    }
}
