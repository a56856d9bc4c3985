/*
 * Wraps the Windows Runtime class Core3D_WinRT.TexMeshData: a MeshData with added texture
 * coordinates, texel data and texture width and height. Its constructors call MeshData's
 * DerivedComposed constructor, so MeshData activates nothing. Each then activates or adopts a
 * native TexMeshData and keeps the ITexMeshData reference in its own _inner. Because the class
 * re-implements IWinRTObject, the inherited Faces, Normals and Vertices query IMeshData from this
 * same native object. The query-interface and type-data caches come from MeshData's
 * implementations.
 */
#pragma warning disable 0108
#nullable enable

namespace Core3D_WinRT
{
    [global::WinRT.WindowsRuntimeType("Core3D_WinRT")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Core3D_WinRT.TexMeshData))]
    [global::ABI.Core3D_WinRT.TexMeshDataRcwFactory]
    [global::WinRT.ProjectedRuntimeClass(typeof(global::Core3D_WinRT.ITexMeshData))]
    public sealed class TexMeshData : Core3D_WinRT.MeshData, global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider, global::System.IEquatable<TexMeshData>
    {
        /// <summary>
        /// Separate from MeshData's private _inner, which stays null for this type; this field
        /// holds the ITexMeshData reference.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;

        private nint ThisPtr => _inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        private global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_ITexMeshData => _inner;
        private static volatile global::WinRT.IObjectReference ___objRef_global__Core3D_WinRT_TexMeshData;
        private static global::WinRT.IObjectReference _objRef_global__Core3D_WinRT_TexMeshData
        {
            get
            {
                var factory = ___objRef_global__Core3D_WinRT_TexMeshData;
                if (factory != null && factory.IsInCurrentContext)
                {
                    return factory;
                }
                return ___objRef_global__Core3D_WinRT_TexMeshData = global::WinRT.ActivationFactory.Get("Core3D_WinRT.TexMeshData");
            }
        }
        /// <summary>
        /// The DerivedComposed base call prevents MeshData's parameterless constructor from
        /// creating a separate native MeshData; the only native object is the one activated here.
        /// </summary>
        public TexMeshData() : base(global::WinRT.DerivedComposed.Instance)
        {
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__Core3D_WinRT_TexMeshData, global::ABI.Core3D_WinRT.ITexMeshDataMethods.IID);
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface((object)this, this.ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// new hides MeshData.FromAbi, so callers get a TexMeshData; a zero pointer gives null.
        /// </summary>
        public static new Core3D_WinRT.TexMeshData FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : global::WinRT.MarshalInspectable<Core3D_WinRT.TexMeshData>.FromAbi(thisPtr);
        internal TexMeshData(global::WinRT.IObjectReference objRef) : base(global::WinRT.DerivedComposed.Instance)
        {
            _inner = objRef.As(global::ABI.Core3D_WinRT.ITexMeshDataMethods.IID);
        }

        /// <summary>
        /// Compares native pointers, so two TexMeshData wrappers over one object are equal, as with
        /// MeshData.
        /// </summary>
        public static bool operator ==(TexMeshData x, TexMeshData y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(TexMeshData x, TexMeshData y) => !(x == y);
        public bool Equals(TexMeshData other) => this == other;
        public override bool Equals(object obj) => obj is TexMeshData that && this == that;
        public override int GetHashCode() => this.ThisPtr.GetHashCode();


        /// <summary>
        /// Always true, unlike MeshData's type check, because this class is sealed.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        /// <summary>
        /// Replaces MeshData's mapping, so every use of NativeObject, including MeshData's lazy
        /// IMeshData query, sees the TexMeshData object.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        // Properties
        public float[] TexCoords
        {
            // Texture members use _inner directly because it already is the ITexMeshData
            // reference.
            get => global::ABI.Core3D_WinRT.ITexMeshDataMethods.get_TexCoords(_objRef_global__Core3D_WinRT_ITexMeshData);
            set => global::ABI.Core3D_WinRT.ITexMeshDataMethods.set_TexCoords(_objRef_global__Core3D_WinRT_ITexMeshData, value);
        }
        public int[] TexData
        {
            get => global::ABI.Core3D_WinRT.ITexMeshDataMethods.get_TexData(_objRef_global__Core3D_WinRT_ITexMeshData);
            set => global::ABI.Core3D_WinRT.ITexMeshDataMethods.set_TexData(_objRef_global__Core3D_WinRT_ITexMeshData, value);
        }
        public uint TexHeight
        {
            get => global::ABI.Core3D_WinRT.ITexMeshDataMethods.get_TexHeight(_objRef_global__Core3D_WinRT_ITexMeshData);
            set => global::ABI.Core3D_WinRT.ITexMeshDataMethods.set_TexHeight(_objRef_global__Core3D_WinRT_ITexMeshData, value);
        }
        public uint TexWidth
        {
            get => global::ABI.Core3D_WinRT.ITexMeshDataMethods.get_TexWidth(_objRef_global__Core3D_WinRT_ITexMeshData);
            set => global::ABI.Core3D_WinRT.ITexMeshDataMethods.set_TexWidth(_objRef_global__Core3D_WinRT_ITexMeshData, value);
        }
        /// <summary>
        /// Defers to MeshData, which returns false, so no IID is withheld from the native lookup.
        /// </summary>
        protected override bool IsOverridableInterface(global::System.Guid iid)
        {
            return base.IsOverridableInterface(iid);
        }


        unsafe global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;

            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
