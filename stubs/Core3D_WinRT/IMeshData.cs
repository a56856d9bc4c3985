// Stands in for the native Core3D_WinRT engine's ABI helpers (IMeshData, IMeshDataFactory): the
// native component is not in the source, so every call answers that the engine is absent (empty
// arrays, no instance).
// MeshData's constructor names the factory helper as _IMeshDataFactoryMethods.
global using _IMeshDataFactoryMethods = global::ABI.Core3D_WinRT.IMeshDataFactoryMethods;
using System;
using WinRT;

namespace ABI.Core3D_WinRT
{
    internal static class IMeshData
    {
    }

    internal static class IMeshDataMethods
    {
        public static Guid IID { get; } = new Guid("F6B5AAE3-3A80-522B-AF2E-C1D65EC5558B");

        public static int[] get_Faces(IObjectReference _obj) => Array.Empty<int>();
        public static void set_Faces(IObjectReference _obj, int[] value) { }
        public static float[] get_Normals(IObjectReference _obj) => Array.Empty<float>();
        public static void set_Normals(IObjectReference _obj, float[] value) { }
        public static float[] get_Vertices(IObjectReference _obj) => Array.Empty<float>();
        public static void set_Vertices(IObjectReference _obj, float[] value) { }
    }

    internal static class IMeshDataFactory
    {
    }

    internal static class IMeshDataFactoryMethods
    {
        public static Guid IID { get; } = new Guid("D04F1B20-88C8-5A9C-9872-E698F7925D5A");

        public static IntPtr CreateInstance(IObjectReference _obj, object baseInterface, out IntPtr innerInterface)
        {
            innerInterface = IntPtr.Zero;
            return IntPtr.Zero;
        }
    }
}
