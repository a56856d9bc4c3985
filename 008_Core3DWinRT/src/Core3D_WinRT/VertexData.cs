/*
 * Wraps the sealed Windows Runtime class Core3D_WinRT.VertexData, which holds int Indices and
 * float Normals and Vertices in the native object. An instance is built in one of two ways. Either
 * a new instance is activated through a context-checked static factory, or FromAbi and the
 * internal constructor adopt an existing reference. Both paths leave _inner as the IVertexData
 * reference every property calls through. The two caches are created on first access through
 * IWinRTObject. GetInterface forwards interface queries, apart from IInspectable, to the native
 * object.
 */
#pragma warning disable 0108
#nullable enable

namespace Core3D_WinRT
{
    [global::WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Core3D_WinRT.VertexData))]
    [global::ABI.Core3D_WinRT.VertexDataRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::Core3D_WinRT.IVertexData))]
    public sealed class VertexData : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider, global::System.IEquatable<VertexData>
    {
        /// <summary>
        /// Read by ThisPtr, NativeObject and every property; not reassigned after construction.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;

        private global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_IVertexData => _inner;
        private static volatile global::WinRT.IObjectReference ___objRef_global__Core3D_WinRT_VertexData;
        private static global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_VertexData
        {
            get
            {
                // Copied into a local so the null check and the context check test the same
                // reference even if another thread replaces the field.
                var factory = ___objRef_global__Core3D_WinRT_VertexData;
                if (factory != null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // This runs when no factory is cached yet, or when the cached one belongs to
                // another COM context.
                return ___objRef_global__Core3D_WinRT_VertexData = global::WinRT.ActivationFactory.Get("Core3D_WinRT.VertexData");
            }
        }
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>? _queryInterfaceCache;
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>? _additionalTypeData;



        private nint ThisPtr => _inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        public VertexData()
        {
            // Activation and the IVertexData query come first, because RegisterObjectForInterface
            // on the next line needs ThisPtr.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__Core3D_WinRT_VertexData, global::ABI.Core3D_WinRT.IVertexDataMethods.IID);
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface((object)this, this.ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// Zero gives null; other pointers may resolve to a wrapper already registered for them.
        /// </summary>
        public static Core3D_WinRT.VertexData FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : global::WinRT.MarshalInspectable<Core3D_WinRT.VertexData>.FromAbi(thisPtr);
        internal VertexData(global::WinRT.IObjectReference objRef)
        {
            // Adopts a reference obtained elsewhere, narrowed to the IVertexData interface that
            // the properties call.
            _inner = objRef.As(global::ABI.Core3D_WinRT.IVertexDataMethods.IID);
        }

        /// <summary>
        /// If a and b wrap the same native pointer, a == b and a.Equals(b) are true and their hash
        /// codes match, even though they are different managed objects.
        /// </summary>
        public static bool operator ==(VertexData x, VertexData y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(VertexData x, VertexData y) => !(x == y);
        public bool Equals(VertexData other) => this == other;
        public override bool Equals(object obj) => obj is VertexData that && this == that;
        public override int GetHashCode() => this.ThisPtr.GetHashCode();


        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Only one dictionary is ever published; a thread that loses the race discards its own
            // and returns the winner's.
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
        public int[] Indices
        {
            // No member changes single elements, so each set passes a whole array to the native
            // object.
            get => global::ABI.Core3D_WinRT.IVertexDataMethods.get_Indices(_objRef_global__Core3D_WinRT_IVertexData);
            set => global::ABI.Core3D_WinRT.IVertexDataMethods.set_Indices(_objRef_global__Core3D_WinRT_IVertexData, value);
        }
        public float[] Normals
        {
            get => global::ABI.Core3D_WinRT.IVertexDataMethods.get_Normals(_objRef_global__Core3D_WinRT_IVertexData);
            set => global::ABI.Core3D_WinRT.IVertexDataMethods.set_Normals(_objRef_global__Core3D_WinRT_IVertexData, value);
        }
        public float[] Vertices
        {
            get => global::ABI.Core3D_WinRT.IVertexDataMethods.get_Vertices(_objRef_global__Core3D_WinRT_IVertexData);
            set => global::ABI.Core3D_WinRT.IVertexDataMethods.set_Vertices(_objRef_global__Core3D_WinRT_IVertexData, value);
        }
        /// <summary>
        /// Returns false for every IID, so this sealed type never holds a query back from the
        /// native object.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }


        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;

            // IInspectable is left to the runtime's default handling; other IIDs are tried against
            // the native object.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // A non-negative HRESULT from TryAs means ppv holds the requested interface.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
