/*
 * Wraps a Windows Runtime object of runtime class Core3D_WinRT.GridBuffer so managed code can read
 * and set its Width, Height, Depth, its uint Data array and its float World array. The public
 * constructor activates a new native instance through a cached activation factory. FromAbi and the
 * internal constructor instead adopt an existing native object. In every case _inner ends as the
 * IGridBuffer reference that every property calls through, so all state lives on the native side.
 * Equality and hashing use the native pointer, not the managed reference.
 */
#pragma warning disable 0108
#nullable enable

namespace Core3D_WinRT
{
    [global::WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Core3D_WinRT.GridBuffer))]
    [global::ABI.Core3D_WinRT.GridBufferRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::Core3D_WinRT.IGridBuffer))]
    public sealed class GridBuffer : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider, global::System.IEquatable<GridBuffer>
    {
        /// <summary>
        /// Assigned once by a constructor and never changed, so ThisPtr, equality and the hash stay
        /// stable for the wrapper's lifetime.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;

        /// <summary>
        /// Both dictionaries start null and are built only on first access through IWinRTObject;
        /// volatile lets other threads see the published dictionary.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>? _queryInterfaceCache;
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>? _additionalTypeData;



        /// <summary>
        /// This native pointer is the wrapper's identity: ==, Equals and GetHashCode compare or
        /// hash it.
        /// </summary>
        private nint ThisPtr => _inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        private global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_IGridBuffer => _inner;
        private static volatile global::WinRT.IObjectReference ___objRef_global__Core3D_WinRT_GridBuffer;
        private static global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_GridBuffer
        {
            get
            {
                // A cached factory is reused only while it belongs to the current COM context;
                // otherwise a new one is fetched and replaces the cached one.
                var factory = ___objRef_global__Core3D_WinRT_GridBuffer;
                if (factory != null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                return ___objRef_global__Core3D_WinRT_GridBuffer = global::WinRT.ActivationFactory.Get("Core3D_WinRT.GridBuffer");
            }
        }
        public GridBuffer()
        {
            // _inner must be assigned before the next line, because RegisterObjectForInterface
            // reads ThisPtr from it.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__Core3D_WinRT_GridBuffer, global::ABI.Core3D_WinRT.IGridBufferMethods.IID);
            // Maps the native pointer to this object, so marshalling that pointer back returns
            // this wrapper rather than a second one.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface((object)this, this.ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// A zero pointer gives null; any other pointer goes to the marshaller, which may hand back
        /// an existing wrapper.
        /// </summary>
        public static Core3D_WinRT.GridBuffer FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : global::WinRT.MarshalInspectable<Core3D_WinRT.GridBuffer>.FromAbi(thisPtr);
        internal GridBuffer(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Core3D_WinRT.IGridBufferMethods.IID);
        }

        /// <summary>
        /// Null counts as pointer zero, so null == null is true and null never equals a live
        /// wrapper; two distinct wrappers over one native object compare equal.
        /// </summary>
        public static bool operator ==(GridBuffer x, GridBuffer y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(GridBuffer x, GridBuffer y) => !(x == y);
        public bool Equals(GridBuffer other) => this == other;
        public override bool Equals(object obj) => obj is GridBuffer that && this == that;
        public override int GetHashCode() => this.ThisPtr.GetHashCode();


        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // When threads race, CompareExchange keeps the first stored dictionary, and every
            // caller returns that one.
            _ = global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache is null ? MakeQueryInterfaceCache() : _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            _ = global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData is null ? MakeAdditionalTypeData() : _additionalTypeData;

        // Properties
        public uint[] Data
        {
            // Each get and set is a call on the native object; nothing is held on the managed side
            // between calls.
            get => global::ABI.Core3D_WinRT.IGridBufferMethods.get_Data(_objRef_global__Core3D_WinRT_IGridBuffer);
            set => global::ABI.Core3D_WinRT.IGridBufferMethods.set_Data(_objRef_global__Core3D_WinRT_IGridBuffer, value);
        }
        public uint Depth
        {
            get => global::ABI.Core3D_WinRT.IGridBufferMethods.get_Depth(_objRef_global__Core3D_WinRT_IGridBuffer);
            set => global::ABI.Core3D_WinRT.IGridBufferMethods.set_Depth(_objRef_global__Core3D_WinRT_IGridBuffer, value);
        }
        public uint Height
        {
            get => global::ABI.Core3D_WinRT.IGridBufferMethods.get_Height(_objRef_global__Core3D_WinRT_IGridBuffer);
            set => global::ABI.Core3D_WinRT.IGridBufferMethods.set_Height(_objRef_global__Core3D_WinRT_IGridBuffer, value);
        }
        public uint Width
        {
            get => global::ABI.Core3D_WinRT.IGridBufferMethods.get_Width(_objRef_global__Core3D_WinRT_IGridBuffer);
            set => global::ABI.Core3D_WinRT.IGridBufferMethods.set_Width(_objRef_global__Core3D_WinRT_IGridBuffer, value);
        }
        public float[] World
        {
            get => global::ABI.Core3D_WinRT.IGridBufferMethods.get_World(_objRef_global__Core3D_WinRT_IGridBuffer);
            set => global::ABI.Core3D_WinRT.IGridBufferMethods.set_World(_objRef_global__Core3D_WinRT_IGridBuffer, value);
        }
        /// <summary>
        /// Returns false for every IID, so GetInterface never skips the native lookup on this
        /// account.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }


        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;

            // IInspectable queries are returned as NotHandled and left to the runtime's default
            // handling; only other IIDs go to the native object.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // TryAs yields an HRESULT where zero or above is success and ppv holds the interface;
            // any failure falls through to NotHandled.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
