using System;
using System.Runtime.InteropServices.Marshalling;
using WinRT;
using WinRT.Interop;

#pragma warning disable CS0169 // The field is never used

namespace ABI.Core3D_WinRT
{
    using global::Core3D_WinRT;
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
#if EMBED
    internal
#else
    public
#endif
    struct VertexData
    {
        public static global::WinRT.IObjectReference CreateMarshaler(global::Core3D_WinRT.VertexData obj) => (obj is not null) ? MarshalInspectable<global::Core3D_WinRT.VertexData>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Core3D_WinRT.IVertexDataMethods.IID, unwrapObject: true) : null;
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Core3D_WinRT.VertexData obj) => MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Core3D_WinRT.IVertexDataMethods.IID, unwrapObject: true);
        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => (value is not null) ? MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;
        public static global::Core3D_WinRT.VertexData FromAbi(IntPtr thisPtr) => global::Core3D_WinRT.VertexData.FromAbi(thisPtr);
        public static IntPtr FromManaged(global::Core3D_WinRT.VertexData obj) => (obj is not null) ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        public static MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.MarshalerArray  CreateMarshalerArray(global::Core3D_WinRT.VertexData[] array) => MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.GetAbiArray(box);
        public static global::Core3D_WinRT.VertexData[] FromAbiArray(object box) => MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Core3D_WinRT.VertexData[] array, object box) => MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.CopyAbiArray(array, box, FromAbi);
        public static (int length, IntPtr data) FromManagedArray(global::Core3D_WinRT.VertexData[] array) => MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) { MarshalInspectable<object>.DisposeMarshaler(value); }
        public static void DisposeMarshalerArray(MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.MarshalerArray array) { MarshalInterfaceHelper<global::Core3D_WinRT.VertexData>.DisposeMarshalerArray(array); }
        public static void DisposeAbi(IntPtr abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static unsafe void DisposeAbiArray(object box)  => MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class VertexDataRcwFactoryAttribute : WinRTImplementationTypeRcwFactoryAttribute
    {
        public override object CreateInstance(IInspectable inspectable) => new global::Core3D_WinRT.VertexData(inspectable.ObjRef);
    }
}
