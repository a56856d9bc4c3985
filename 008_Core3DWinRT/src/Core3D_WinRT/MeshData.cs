/*
 * Wraps the composable Windows Runtime class Core3D_WinRT.MeshData, which exposes int Faces and
 * float Normals and Vertices stored in the native object. Unlike the sealed wrappers, this class
 * can be subclassed. When a derived type runs the public constructor, it passes itself as the
 * outer object so the native side aggregates it. The DerivedComposed constructor lets a subclass
 * skip activation entirely and supply its own native object. The IMeshData reference is queried
 * lazily from whatever NativeObject the runtime type reports, which is how TexMeshData reuses
 * these properties.
 */
#pragma warning disable 0108
#nullable enable

namespace Core3D_WinRT
{
    [global::WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Core3D_WinRT.MeshData))]
    [global::ABI.Core3D_WinRT.MeshDataRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::Core3D_WinRT.IMeshData))]
    public partial class MeshData : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider, global::System.IEquatable<MeshData>
    {
        /// <summary>
        /// Stays null when the DerivedComposed constructor ran, because the subclass then holds the
        /// native reference.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;

        private volatile global::WinRT.IObjectReference? ___objRef_global__Core3D_WinRT_IMeshData;
        private global::WinRT.IObjectReference Make___objRef_global__Core3D_WinRT_IMeshData()
        {
            // The query goes through the IWinRTObject interface rather than _inner, so a subclass
            // that re-implements it supplies the source object. Racing callers all end up with the
            // first reference stored.
            _ = global::System.Threading.Interlocked.CompareExchange(ref ___objRef_global__Core3D_WinRT_IMeshData, ((global::WinRT.IWinRTObject)this).NativeObject.As<global::WinRT.Interop.IUnknownVftbl>(global::ABI.Core3D_WinRT.IMeshDataMethods.IID), null);
            return ___objRef_global__Core3D_WinRT_IMeshData;
        }
        private global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_IMeshData => ___objRef_global__Core3D_WinRT_IMeshData ?? Make___objRef_global__Core3D_WinRT_IMeshData();
        private static volatile global::WinRT.IObjectReference ___objRef_global__Core3D_WinRT_IMeshDataFactory;
        private static global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_IMeshDataFactory
        {
            get
            {
                var factory = ___objRef_global__Core3D_WinRT_IMeshDataFactory;
                if (factory != null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                // The factory is requested by its IMeshDataFactory IID, because creation uses
                // CreateInstance with an outer object rather than a plain activation.
                return ___objRef_global__Core3D_WinRT_IMeshDataFactory = global::WinRT.ActivationFactory.Get("Core3D_WinRT.MeshData", global::ABI.Core3D_WinRT.IMeshDataFactoryMethods.IID);
            }
        }
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>? _queryInterfaceCache;
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>? _additionalTypeData;



        private nint ThisPtr => _inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        public MeshData()
        {
            // True only for a subclass. For example, class Derived : MeshData passes itself as
            // baseInspectable, while new MeshData() passes null.
            bool isAggregation = this.GetType() != typeof(global::Core3D_WinRT.MeshData);
            object? baseInspectable = isAggregation ? this : null;
            global::System.IntPtr ptr = _IMeshDataFactoryMethods.CreateInstance(_objRef_global__Core3D_WinRT_IMeshDataFactory, baseInspectable, out global::System.IntPtr innerInstance);
            try
            {
                global::WinRT.ComWrappersHelper.Init(
                    isAggregation,
                    (object)this,
                    ptr,
                    innerInstance,
                    global::ABI.Core3D_WinRT.IMeshDataMethods.IID,
                    out _inner);
            }
            finally
            {
                // The finally block releases this constructor's reference to innerInstance on
                // every path, including when Init throws.
                global::System.Runtime.InteropServices.Marshal.Release(innerInstance);
            }
        }

        public static Core3D_WinRT.MeshData FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : global::WinRT.MarshalInspectable<Core3D_WinRT.MeshData>.FromAbi(thisPtr);
        /// <summary>
        /// Protected internal, so a subclass can also adopt an existing reference, narrowed here to
        /// IMeshData.
        /// </summary>
        protected internal MeshData(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Core3D_WinRT.IMeshDataMethods.IID);
        }

        public static bool operator ==(MeshData x, MeshData y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(MeshData x, MeshData y) => !(x == y);
        public bool Equals(MeshData other) => this == other;
        public override bool Equals(object obj) => obj is MeshData that && this == that;
        public override int GetHashCode() => this.ThisPtr.GetHashCode();


        /// <summary>
        /// Performs no activation and leaves _inner null; TexMeshData calls this and then activates
        /// its own native object.
        /// </summary>
        protected MeshData(WinRT.DerivedComposed _)
        {
        }
        /// <summary>
        /// Reports true only for an exact MeshData, and false for any subclass.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => this.GetType() == typeof(global::Core3D_WinRT.MeshData);
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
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
        public int[] Faces
        {
            // These properties use the lazily queried IMeshData reference, so on a TexMeshData
            // they act on the TexMeshData's native object.
            get => global::ABI.Core3D_WinRT.IMeshDataMethods.get_Faces(_objRef_global__Core3D_WinRT_IMeshData);
            set => global::ABI.Core3D_WinRT.IMeshDataMethods.set_Faces(_objRef_global__Core3D_WinRT_IMeshData, value);
        }
        public float[] Normals
        {
            get => global::ABI.Core3D_WinRT.IMeshDataMethods.get_Normals(_objRef_global__Core3D_WinRT_IMeshData);
            set => global::ABI.Core3D_WinRT.IMeshDataMethods.set_Normals(_objRef_global__Core3D_WinRT_IMeshData, value);
        }
        public float[] Vertices
        {
            get => global::ABI.Core3D_WinRT.IMeshDataMethods.get_Vertices(_objRef_global__Core3D_WinRT_IMeshData);
            set => global::ABI.Core3D_WinRT.IMeshDataMethods.set_Vertices(_objRef_global__Core3D_WinRT_IMeshData, value);
        }
        /// <summary>
        /// A subclass that returns true for an IID makes GetInterface answer NotHandled for it
        /// instead of querying the native object.
        /// </summary>
        protected virtual bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }


        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;

            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // The query is forwarded to NativeObject as the runtime type reports it, which for a
            // subclass may be the subclass's own object.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
