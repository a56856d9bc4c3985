/*
 * Base for the Direct3D 11 views wrapped by this library. It reports each resource's size and
 * registration to the owning device and keeps lists of which shaders currently hold its
 * depth-stencil, render-target, shader-resource or unordered-access view. Bind calls check device,
 * validity and exclusivity under a lock, then flush a deferred context when a different context is
 * about to use the data. Dispose detaches every binding before subclasses free their GPU objects.
 * Static Delete and Resize helpers replace a caller's field in place: they dispose the old object
 * and construct a new one when its size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using Dental.VisLibPP.DirectX._1D;
using Dental.VisLibPP.DirectX._2D;
using Dental.VisLibPP.DirectX._3D;
using Dental.VisLibPP.DirectX.Buffers;

namespace Dental.VisLibPP.DirectX
{
    /// <summary>
    /// Instances sort by SizeInBytes. Subclasses supply the views, GetName, CleanUp and, when they
    /// support it, UAV regeneration per mip level.
    /// </summary>
    public abstract class DX_Resource : IDisposable, IComparable<DX_Resource>
    {
        /// <summary>
        /// Narrowed from the constructor's long argument. The same value is added to device memory
        /// usage on construction and removed again in Unlink.
        /// </summary>
        public readonly int SizeInBytes;
        public readonly DX_Context Context;

        /// <summary>
        /// Set only by Invalidate. Every Bind method throws once it is true, and Resize treats an
        /// invalid resource as one that must be rebuilt.
        /// </summary>
        private bool _invalid;
        public bool Invalid => _invalid;

        /// <summary>
        /// Context of the last DSV, RTV or UAV bind. SyncCore compares it with the next user's
        /// context to decide whether a deferred context must be flushed first, and clears it
        /// afterwards.
        /// </summary>
        private DX_Context _lastWriteContext;
        /// <summary>
        /// Accumulates whether a deferred context wrote to this resource since the last flush. It
        /// is reset together with _lastWriteContext in SyncCore.
        /// </summary>
        private bool _needSynchronization;

        /// <summary>
        /// Guards the four binding lists. Calls to SyncCore and to the context and shader setters
        /// happen after the lock is released.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Depth-stencil bindings keep only the shader, with no slot, because SetDSV takes no slot
        /// here.
        /// </summary>
        private readonly List<DX_Shader_Base> _bindsDSV = new List<DX_Shader_Base>();
        /// <summary>
        /// Render-target bindings use integer slots. Shader-resource and unordered-access bindings
        /// use named string slots.
        /// </summary>
        private readonly List<GPUSlotBinding<int>> _bindsRTV = new List<GPUSlotBinding<int>>();
        private readonly List<GPUSlotBinding<string>> _bindsSRV = new List<GPUSlotBinding<string>>();
        private readonly List<GPUSlotBinding<string>> _bindsUAV = new List<GPUSlotBinding<string>>();

        protected ID3D11DepthStencilView DSV;
        /// <summary>
        /// Mip level the current UAV was built for. BindUAV compares it with the requested mip
        /// before deciding whether to rebuild the view.
        /// </summary>
        protected int MIP4UAV;
        protected ID3D11RenderTargetView RTV;
        protected ID3D11ShaderResourceView SRV;
        protected ID3D11UnorderedAccessView UAV;

        /// <summary>
        /// When context is null the resource is neither counted nor registered, and Unlink skips
        /// removal the same way. Any member that goes through Device or Context would fail in that
        /// case.
        /// </summary>
        protected DX_Resource(DX_Context context, long sizeInBytes)
        {
            Context = context;
            SizeInBytes = (int)sizeInBytes;
            if (context != null)
            {
                Context.Device.AddMemoryUsage(SizeInBytes);
                Context.Device.AddResource(this);
            }
        }

        /// <summary>
        /// Raw D3D11 device reached through the context. Bind methods compare it with the shader's
        /// device before touching any view.
        /// </summary>
        protected ID3D11Device Device => Context.Device.Device;

        /// <summary>
        /// Orders by byte size only. For example, a 256-byte resource compared with a 1024-byte one
        /// gives a negative result, so sorted lists come out smallest first.
        /// </summary>
        public int CompareTo(DX_Resource other)
        {
            return SizeInBytes.CompareTo(other.SizeInBytes);
        }

        /// <summary>
        /// Order matters here. Unlink detaches shaders and frees the views while the subclass
        /// objects still exist, then CleanUp releases the subclass resources, and only then is the
        /// object marked invalid.
        /// </summary>
        public void Dispose()
        {
            Unlink();
            CleanUp();
            Invalidate();
        }

        public void Invalidate()
        {
            _invalid = true;
        }

        /// <summary>
        /// Without a slot, each non-null texture gets BindSRV with no slot, and BindSRV treats that
        /// as an unbind from this shader. With a slot prefix, names are prefix plus the index. The
        /// index also advances for null entries, so with prefix "tex" the list [a, null, b] binds a
        /// to "tex0" and b to "tex2".
        /// </summary>
        public static void BindAllToSRV<T>(IReadOnlyCollection<DX_Texture1D<T>> textures, DX_Shader_Base shader, string slot = null) where T : unmanaged
        {
            if (string.IsNullOrEmpty(slot))
            {
                foreach (var texture in textures.Where(texture => texture != null))
                {
                    texture.BindSRV(shader);
                }
                return;
            }
            int i = 0;
            foreach (var texture in textures)
            {
                texture?.BindSRV(shader, $"{slot}{i}");
                i++;
            }
        }

        /// <summary>
        /// slot -1 means unbind from this shader. Any other value binds the DSV, but only when no
        /// binding of any kind exists on this resource. A shader that is not Ready makes both cases
        /// a silent no-op.
        /// </summary>
        public void BindDSV(DX_Shader_Base shader, int slot = -1)
        {
            if (DSV == null)
                throw new ArgumentException("No Depth Stencil View.");
            // A null shader makes the right side null, so this check throws whenever Device is
            // non-null.
            if (Device != shader?.ExtContext.Device.Device)
                throw new ArgumentException("Devices do not match! D3D11 failure is imminent.");
            if (shader.Invalid)
                throw new ArgumentException("Shader is no longer valid");
            if (Invalid)
                throw new ArgumentException("Resource is no longer valid");
            if (!shader.Ready)
                return;

            {
                lock (_lock)
                {
                    // Unbind path. It returns before the exclusivity checks, so unbinding never
                    // throws for an existing binding.
                    if (slot == -1)
                    {
                        UnbindDSV(shader);
                        return;
                    }

                    // Exclusivity: a depth-stencil bind is refused while the resource is held as
                    // DSV, UAV, SRV or RTV.
                    if (_bindsDSV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsUAV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsSRV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsRTV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");

                    _bindsDSV.Add(shader);
                }
                // SyncCore runs with the resource's own Context because SetDSV is issued on that
                // context, not on the shader's.
                SyncCore(Context);
                Context.SetDSV(DSV);
                Context.Device.AddBinding(this, shader.ShortName);
                // This counts as a write. A deferred shader context marks the data as needing a
                // flush before another context reads it.
                _needSynchronization |= shader.ExtContext.IsDeferred;
                _lastWriteContext = shader.ExtContext;
            }
        }

        /// <summary>
        /// Same rules as BindDSV, with a real slot index: -1 unbinds, and binding requires no
        /// existing binding of any kind.
        /// </summary>
        public void BindRTV(DX_Shader_Base shader, int slot = -1)
        {
            if (RTV == null)
                throw new ArgumentException("No Render Target View.");
            if (Device != shader?.ExtContext.Device.Device)
                throw new ArgumentException("Devices do not match! D3D11 failure is imminent.");
            if (shader.Invalid)
                throw new ArgumentException("Shader is no longer valid");
            if (Invalid)
                throw new ArgumentException("Resource is no longer valid");
            if (!shader.Ready)
                return;

            {
                lock (_lock)
                {
                    // slot -1 is the unbind signal, so render-target slots passed here must be 0
                    // or greater to bind.
                    if (slot == -1)
                    {
                        UnbindRTV(shader);
                        return;
                    }

                    if (_bindsRTV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsUAV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsSRV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsDSV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");

                    // The list records the shader together with the slot so that UnbindRTV and
                    // Unlink can clear the same slot later.
                    _bindsRTV.Add(new GPUSlotBinding<int>(shader, slot));
                }
                SyncCore(Context);
                // The RTV is set on the resource's Context, while the later write tracking uses
                // the shader's ExtContext.
                Context.SetRTV(slot, RTV);
                Context.Device.AddBinding(this, shader.ShortName + ":" + slot);
                _needSynchronization |= shader.ExtContext.IsDeferred;
                _lastWriteContext = shader.ExtContext;
            }
        }

        /// <summary>
        /// A null or empty slot unbinds. Several SRV bindings may coexist, but one is refused while
        /// any UAV, RTV or DSV binding exists.
        /// </summary>
        public void BindSRV(DX_Shader_Base shader, string slot = null)
        {
            if (SRV == null)
                throw new ArgumentException("No Shader Resource View.");
            if (Device != shader?.ExtContext.Device.Device)
                throw new ArgumentException("Devices do not match! D3D11 failure is imminent.");
            if (shader.Invalid)
                throw new ArgumentException("Shader is no longer valid");
            if (Invalid)
                throw new ArgumentException("Resource is no longer valid");
            if (!shader.Ready)
                return;

            {
                lock (_lock)
                {
                    if (string.IsNullOrEmpty(slot))
                    {
                        UnbindSRV(shader);
                        return;
                    }

                    // The _bindsSRV count is not checked, so the same resource can feed any number
                    // of shaders or slots as a read-only input.
                    if (_bindsUAV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsRTV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsDSV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");

                    _bindsSRV.Add(new GPUSlotBinding<string>(shader, slot));
                }
                // Flushes a pending deferred write before the shader's context reads the data. SRV
                // binds do not set _lastWriteContext or _needSynchronization.
                SyncCore(shader.ExtContext);
                shader.SetSRV(slot, SRV);
                Context.Device.AddBinding(this, shader.ShortName + ":" + slot);
            }
        }

        /// <summary>
        /// A null or empty slot unbinds. Otherwise the bind needs no binding of any kind, and a mip
        /// different from MIP4UAV makes the view be rebuilt for that level first.
        /// </summary>
        public void BindUAV(DX_Shader_Base shader, string slot = null, int mip = 0)
        {
            if (UAV == null)
                throw new ArgumentException("No Unordered Access View.");
            if (Device != shader?.ExtContext.Device.Device)
                throw new ArgumentException("Devices do not match! D3D11 failure is imminent.");
            if (shader.Invalid)
                throw new ArgumentException("Shader is no longer valid");
            if (Invalid)
                throw new ArgumentException("Resource is no longer valid");
            if (!shader.Ready)
                return;

            {
                lock (_lock)
                {
                    if (string.IsNullOrEmpty(slot))
                    {
                        UnbindUAV(shader);
                        return;
                    }

                    if (_bindsUAV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsSRV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsRTV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");
                    if (_bindsDSV.Count > 0)
                        throw new ArgumentException("Resource is already used! D3D11 failure is imminent.");

                    // Mip change. The old UAV is disposed and GenUAV4MIP is expected to assign UAV
                    // for MIP4UAV. The base GenUAV4MIP does nothing, so without an override the
                    // shader below receives a null view.
                    if (MIP4UAV != mip)
                    {
                        MIP4UAV = mip;
                        foreach (var bind in _bindsUAV)
                        {
                            if (bind.Shader.Ready)
                                bind.Shader.SetUAV(bind.Slot, null);
                        }
                        _bindsUAV.Clear();
                        UAV?.Dispose();
                        UAV = null;
                        GenUAV4MIP();
                    }

                    _bindsUAV.Add(new GPUSlotBinding<string>(shader, slot));
                }

                // The sync runs before SetUAV so that a pending deferred write from another
                // context is flushed before this shader gets write access.
                SyncCore(shader.ExtContext);
                shader.SetUAV(slot, UAV);
                Context.Device.AddBinding(this, shader.ShortName + ":" + slot);
                _needSynchronization |= shader.ExtContext.IsDeferred;
                _lastWriteContext = shader.ExtContext;
            }
        }

        /// <summary>
        /// Clears through the resource's own Context, not any shader context. The default Int4
        /// clears to zeros.
        /// </summary>
        public void ClearUAV(Int4 values = default)
        {
            Context.ClearUAV(UAV, values);
        }

        public void ClearUAV(Vector4 values)
        {
            Context.ClearUAV(UAV, values);
        }

        /// <summary>
        /// Clears both the UAV and the RTV through one context call, with zeros by default.
        /// </summary>
        public void ClearUAV_RTV(Vector4 values = default)
        {
            Context.ClearUAV_RTV(UAV, RTV, values);
        }

        /// <summary>
        /// Each Delete overload disposes the referenced object when it is non-null and nulls the
        /// caller's variable. A null reference is a no-op, so calling it repeatedly is harmless.
        /// </summary>
        public static void Delete<T>(ref DX_Texture1D<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture3D<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Buffer_Structured<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Buffer_Structured_GPU<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete(ref DX_Sampler r)
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Buffer_Vertex<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete(ref DX_Buffer_Index r)
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Buffer_Raw<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Buffer_Raw_GPU<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture1D_Dynamic<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_GPU<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_GPU_W<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_CPU<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_Shared<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_RT<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture2D_DS<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture3D_Dynamic<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture3D_GPU<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        public static void Delete<T>(ref DX_Texture3D_GPU_W<T> r) where T : unmanaged
        {
            r?.Dispose();
            r = null;
        }

        /// <summary>
        /// A non-positive width deletes the texture. An existing texture is rebuilt only when it is
        /// invalid or its width differs. Format and mip are not compared, so changing only those
        /// keeps the old texture.
        /// </summary>
        public static void Resize<T>(ref DX_Texture1D<T> r, DX_Context context, Format format, int w, bool mip = false) where T : unmanaged
        {
            if (w <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture1D<T>(context, format, w, mip);
            }
            else
            {
                if (r.Invalid || r.W != w)
                {
                    r.Dispose();
                    r = new DX_Texture1D<T>(context, format, w, mip);
                }
            }
        }

        /// <summary>
        /// The size test multiplies the dimensions: w=0, h=600 gives 0 and deletes the texture.
        /// Otherwise rebuild happens only when the texture is invalid or W or H differ; format and
        /// mip changes alone keep it.
        /// </summary>
        public static void Resize<T>(ref DX_Texture2D<T> r, DX_Context context, Format format, int w, int h, bool mip = false) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D<T>(context, format, w, h, mip);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D<T>(context, format, w, h, mip);
                }
            }
        }

        /// <summary>
        /// Same pattern in three dimensions. A product of w*h*s at or below zero deletes the
        /// texture, and rebuild compares W, H and S only.
        /// </summary>
        public static void Resize<T>(ref DX_Texture3D<T> r, DX_Context context, Format format, int w, int h, int s, bool mip = false) where T : unmanaged
        {
            if (w * h * s <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture3D<T>(context, format, w, h, s, mip);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h || r.S != s)
                {
                    r.Dispose();
                    r = new DX_Texture3D<T>(context, format, w, h, s, mip);
                }
            }
        }

        /// <summary>
        /// Exact-size rule. Count 100 with size 120 or size 80 both rebuild the buffer. The counter
        /// flag is not compared, so changing only it keeps the old buffer.
        /// </summary>
        public static void Resize<T>(ref DX_Buffer_Structured<T> r, DX_Context context, int size, bool counter = false) where T : unmanaged
        {
            if (size <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Buffer_Structured<T>(context, size, counter);
            }
            else
            {
                if (r.Invalid || r.Count != size)
                {
                    r.Dispose();
                    r = new DX_Buffer_Structured<T>(context, size, counter);
                }
            }
        }

        /// <summary>
        /// Grow-only variant. Count 100 with size 80 keeps the buffer, and size 120 rebuilds it
        /// with exactly 120 elements, so Count may exceed what the caller asked for.
        /// </summary>
        public static void ResizeAtLeast<T>(ref DX_Buffer_Structured<T> r, DX_Context context, int size, bool counter = false) where T : unmanaged
        {
            if (size <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Buffer_Structured<T>(context, size, counter);
            }
            else
            {
                if (r.Invalid || r.Count < size)
                {
                    r.Dispose();
                    r = new DX_Buffer_Structured<T>(context, size, counter);
                }
            }
        }

        /// <summary>
        /// Exact-size rule as for the structured buffer. It rebuilds when the buffer is invalid or
        /// its Count differs, and deletes when size is at or below zero.
        /// </summary>
        public static void Resize<T>(ref DX_Buffer_Structured_GPU<T> r, DX_Context context, int size, bool counter = false) where T : unmanaged
        {
            if (size <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Buffer_Structured_GPU<T>(context, size, counter);
            }
            else
            {
                if (r.Invalid || r.Count != size)
                {
                    r.Dispose();
                    r = new DX_Buffer_Structured_GPU<T>(context, size, counter);
                }
            }
        }

        /// <summary>
        /// Raw buffers follow the exact-size rule, with Count compared against size.
        /// </summary>
        public static void Resize<T>(ref DX_Buffer_Raw<T> r, DX_Context context, int size) where T : unmanaged
        {
            if (size <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Buffer_Raw<T>(context, size);
            }
            else
            {
                if (r.Invalid || r.Count != size)
                {
                    r.Dispose();
                    r = new DX_Buffer_Raw<T>(context, size);
                }
            }
        }

        public static void Resize<T>(ref DX_Buffer_Raw_GPU<T> r, DX_Context context, int size) where T : unmanaged
        {
            if (size <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Buffer_Raw_GPU<T>(context, size);
            }
            else
            {
                if (r.Invalid || r.Count != size)
                {
                    r.Dispose();
                    r = new DX_Buffer_Raw_GPU<T>(context, size);
                }
            }
        }

        /// <summary>
        /// Same width rule as the 1D texture overload, without a mip option.
        /// </summary>
        public static void Resize<T>(ref DX_Texture1D_Dynamic<T> r, DX_Context context, Format format, int w) where T : unmanaged
        {
            if (w <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture1D_Dynamic<T>(context, format, w);
            }
            else
            {
                if (r.Invalid || r.W != w)
                {
                    r.Dispose();
                    r = new DX_Texture1D_Dynamic<T>(context, format, w);
                }
            }
        }

        /// <summary>
        /// The 2D variants below share one rule. The product w*h decides deletion, and only
        /// Invalid, W or H trigger a rebuild.
        /// </summary>
        public static void Resize<T>(ref DX_Texture2D_GPU<T> r, DX_Context context, Format format, int w, int h) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_GPU<T>(context, format, w, h);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_GPU<T>(context, format, w, h);
                }
            }
        }

        public static void Resize<T>(ref DX_Texture2D_GPU_W<T> r, DX_Context context, Format format, int w, int h) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_GPU_W<T>(context, format, w, h);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_GPU_W<T>(context, format, w, h);
                }
            }
        }

        public static void Resize<T>(ref DX_Texture2D_CPU<T> r, DX_Context context, Format format, int w, int h) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_CPU<T>(context, format, w, h);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_CPU<T>(context, format, w, h);
                }
            }
        }

        public static void Resize<T>(ref DX_Texture2D_Shared<T> r, DX_Context context, Format format, int w, int h) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_Shared<T>(context, format, w, h);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_Shared<T>(context, format, w, h);
                }
            }
        }

        /// <summary>
        /// msaa and uav go to the constructor only. A texture whose size matches keeps its old
        /// sample count and UAV setting.
        /// </summary>
        public static void Resize<T>(ref DX_Texture2D_RT<T> r, DX_Context context, Format format, int w, int h, int msaa = 1, bool uav = false) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_RT<T>(context, format, w, h, msaa, uav);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_RT<T>(context, format, w, h, msaa, uav);
                }
            }
        }

        /// <summary>
        /// As with render targets, msaa is not compared, so only a size change or invalidation
        /// rebuilds the depth-stencil texture.
        /// </summary>
        public static void Resize<T>(ref DX_Texture2D_DS<T> r, DX_Context context, Format format, int w, int h, int msaa = 1) where T : unmanaged
        {
            if (w * h <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture2D_DS<T>(context, format, w, h, msaa);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h)
                {
                    r.Dispose();
                    r = new DX_Texture2D_DS<T>(context, format, w, h, msaa);
                }
            }
        }

        /// <summary>
        /// The 3D variants below compare W, H and S and delete when w*h*s is at or below zero.
        /// </summary>
        public static void Resize<T>(ref DX_Texture3D_Dynamic<T> r, DX_Context context, Format format, int w, int h, int s) where T : unmanaged
        {
            if (w * h * s <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture3D_Dynamic<T>(context, format, w, h, s);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h || r.S != s)
                {
                    r.Dispose();
                    r = new DX_Texture3D_Dynamic<T>(context, format, w, h, s);
                }
            }
        }

        public static void Resize<T>(ref DX_Texture3D_GPU<T> r, DX_Context context, Format format, int w, int h, int s) where T : unmanaged
        {
            if (w * h * s <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture3D_GPU<T>(context, format, w, h, s);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h || r.S != s)
                {
                    r.Dispose();
                    r = new DX_Texture3D_GPU<T>(context, format, w, h, s);
                }
            }
        }

        public static void Resize<T>(ref DX_Texture3D_GPU_W<T> r, DX_Context context, Format format, int w, int h, int s) where T : unmanaged
        {
            if (w * h * s <= 0)
            {
                Delete(ref r);
                return;
            }
            if (r == null)
            {
                r = new DX_Texture3D_GPU_W<T>(context, format, w, h, s);
            }
            else
            {
                if (r.Invalid || r.W != w || r.H != h || r.S != s)
                {
                    r.Dispose();
                    r = new DX_Texture3D_GPU_W<T>(context, format, w, h, s);
                }
            }
        }

        /// <summary>
        /// The name is left-aligned in 20 columns, then the formatted byte size in another 20, for
        /// tabular resource listings.
        /// </summary>
        public override string ToString()
        {
            return $"{GetName(),-20} {MemoryUtils.FormatMemorySize(SizeInBytes),-20}";
        }

        /// <summary>
        /// Called by Dispose after Unlink has released the views. Subclasses free their own GPU
        /// objects here.
        /// </summary>
        protected virtual void CleanUp()
        {
        }

        /// <summary>
        /// Called by BindUAV after it has disposed the old UAV and updated MIP4UAV. An override
        /// must assign UAV for that mip level.
        /// </summary>
        protected virtual void GenUAV4MIP()
        {
        }

        /// <summary>
        /// Used by subclasses before touching the data. A deferred Context forces the flag on, then
        /// SyncCore(null) flushes the last writer if it is deferred. Nothing happens when no write
        /// context is recorded.
        /// </summary>
        protected void Sync()
        {
            if (Context.IsDeferred)
                _needSynchronization = true;
            SyncCore(null);
        }

        /// <summary>
        /// Example: the last writer is deferred context D and the next user is immediate context I.
        /// The flag becomes true, D.Sync(false) runs, and the record is cleared. With two immediate
        /// contexts and no pending flag, the record is cleared without a flush.
        /// </summary>
        private void SyncCore(DX_Context context)
        {
            // Same context, or both null: its commands already stay in order, so no flush is
            // needed and the record is kept.
            if (context == _lastWriteContext)
            {
                return;
            }

            // A context switch requires a flush if either side records commands for later
            // execution.
            if (context != _lastWriteContext && _lastWriteContext != null && context != null)
            {
                _needSynchronization |= _lastWriteContext.IsDeferred || context.IsDeferred;
            }

            // Only a deferred last writer can be flushed here. In every branch the record is
            // reset, so the next bind starts without a pending writer.
            if (_needSynchronization && _lastWriteContext != null && _lastWriteContext.IsDeferred)
            {
                _lastWriteContext.Sync(false);
                _needSynchronization = false;
                _lastWriteContext = null;
            }
            else
            {
                _needSynchronization = false;
                _lastWriteContext = null;
            }
        }

        /// <summary>
        /// Removes the first binding held by this shader and clears the context's DSV. Shaders
        /// without a binding leave everything unchanged.
        /// </summary>
        private void UnbindDSV(DX_Shader_Base shader)
        {
            if (!shader.Ready)
                return;

            lock (_lock)
            {
                // The break right after Remove stops enumeration. Continuing to enumerate the
                // modified list would throw.
                foreach (var bind in _bindsDSV.Where(bind => shader == bind))
                {
                    Context.SetDSV();
                    _bindsDSV.Remove(bind);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the recorded slot on the resource's Context and drops only the first binding for
        /// this shader. Other shaders keep theirs.
        /// </summary>
        private void UnbindRTV(DX_Shader_Base shader)
        {
            if (!shader.Ready)
                return;

            lock (_lock)
            {
                foreach (var bind in _bindsRTV.Where(bind => shader == bind.Shader))
                {
                    // Remove matches the struct by value, that is the same shader and slot, and
                    // takes the first such entry.
                    Context.SetRTV(bind.Slot);
                    _bindsRTV.Remove(bind);
                    break;
                }
            }
        }

        /// <summary>
        /// Detaches the first SRV binding of this shader by giving its slot a null view. Other
        /// shaders reading the same resource keep their bindings.
        /// </summary>
        private void UnbindSRV(DX_Shader_Base shader)
        {
            if (!shader.Ready)
                return;

            lock (_lock)
            {
                foreach (var bind in _bindsSRV.Where(bind => shader == bind.Shader))
                {
                    bind.Shader.SetSRV(bind.Slot, null);
                    _bindsSRV.Remove(bind);
                    break;
                }
            }
        }

        /// <summary>
        /// Same pattern for UAV bindings. SetUAV is called with only the slot to detach it.
        /// </summary>
        private void UnbindUAV(DX_Shader_Base shader)
        {
            if (!shader.Ready)
                return;

            lock (_lock)
            {
                foreach (var bind in _bindsUAV.Where(bind => shader == bind.Shader))
                {
                    bind.Shader.SetUAV(bind.Slot);
                    _bindsUAV.Remove(bind);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears every binding list under the lock, detaching each from shaders that are still
        /// ready. It then disposes all four views and removes the resource from the device's
        /// memory, binding and resource tracking. A null Context skips the device tracking.
        /// </summary>
        private void Unlink()
        {
            // The lists are cleared even for shaders that are no longer Ready. Such shaders are
            // just not called.
            lock (_lock)
            {
                foreach (var bind in _bindsSRV)
                {
                    if (bind.Shader.Ready)
                        bind.Shader.SetSRV(bind.Slot, null);
                }
                _bindsSRV.Clear();

                foreach (var bind in _bindsUAV)
                {
                    if (bind.Shader.Ready)
                        bind.Shader.SetUAV(bind.Slot, null);
                }
                _bindsUAV.Clear();

                foreach (var bind in _bindsRTV)
                {
                    if (bind.Shader.Ready)
                        Context.SetRTV(bind.Slot);
                }
                _bindsRTV.Clear();

                foreach (var bind in _bindsDSV)
                {
                    if (bind.Ready)
                        Context.SetDSV();
                }
                _bindsDSV.Clear();
            }

            // The views are disposed only after every shader and context reference has been
            // dropped, so nothing still refers to a freed view.
            SRV?.Dispose();
            SRV = null;
            UAV?.Dispose();
            UAV = null;
            RTV?.Dispose();
            RTV = null;
            DSV?.Dispose();
            DSV = null;

            if (Context != null)
            {
                Context.Device.RemoveMemoryUsage(SizeInBytes);
                Context.Device.RemoveBinding(this);
                Context.Device.RemoveResource(this);
            }
        }

        /// <summary>
        /// Each Clear overload goes through the resource's Context and needs a DSV. The
        /// parameterless form clears depth to 1 and stencil to 0.
        /// </summary>
        public void Clear(float depth)
        {
            Context.ClearDSV(DSV, depth);
        }

        public void Clear(byte stencil)
        {
            Context.ClearDSV(DSV, stencil);
        }

        public void Clear(float depth = 1f, byte stencil = 0)
        {
            Context.ClearDSV(DSV, depth, stencil);
        }

        /// <summary>
        /// Supplies the label that ToString prints for resource listings.
        /// </summary>
        protected abstract string GetName();

        /// <summary>
        /// Pairs a shader with the slot its view occupies. The slot is int for render targets and a
        /// named string for shader-resource and unordered-access views.
        /// </summary>
        public struct GPUSlotBinding<T>
        {
            public readonly DX_Shader_Base Shader;
            public readonly T Slot;

            public GPUSlotBinding(DX_Shader_Base shader, T slot)
            {
                Shader = shader;
                Slot = slot;
            }
        }
    }
}
