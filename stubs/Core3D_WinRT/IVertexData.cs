// Stands in for the native Core3D_WinRT engine's ABI helpers (IVertexData): the native component
// is not in the source, so every call answers that the engine is absent (empty arrays).
using System;
using WinRT;

namespace ABI.Core3D_WinRT
{
    internal static class IVertexData
    {
    }

    internal static class IVertexDataMethods
    {
        public static Guid IID { get; } = new Guid("4045DAF6-E9E8-536C-A825-9E374C1058F3");

        public static int[] get_Indices(IObjectReference _obj) => Array.Empty<int>();
        public static void set_Indices(IObjectReference _obj, int[] value) { }
        public static float[] get_Normals(IObjectReference _obj) => Array.Empty<float>();
        public static void set_Normals(IObjectReference _obj, float[] value) { }
        public static float[] get_Vertices(IObjectReference _obj) => Array.Empty<float>();
        public static void set_Vertices(IObjectReference _obj, float[] value) { }
    }
}
