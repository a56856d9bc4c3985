// Stands in for the native Core3D_WinRT engine's ABI helpers (ITexMeshData): the native component
// is not in the source, so every call answers that the engine is absent (empty arrays, zero sizes).
using System;
using WinRT;

namespace ABI.Core3D_WinRT
{
    internal static class ITexMeshData
    {
    }

    internal static class ITexMeshDataMethods
    {
        public static Guid IID { get; } = new Guid("09E30B41-AAE8-50E1-B659-96A02C4C8D2E");

        public static float[] get_TexCoords(IObjectReference _obj) => Array.Empty<float>();
        public static void set_TexCoords(IObjectReference _obj, float[] value) { }
        public static int[] get_TexData(IObjectReference _obj) => Array.Empty<int>();
        public static void set_TexData(IObjectReference _obj, int[] value) { }
        public static uint get_TexHeight(IObjectReference _obj) => 0;
        public static void set_TexHeight(IObjectReference _obj, uint value) { }
        public static uint get_TexWidth(IObjectReference _obj) => 0;
        public static void set_TexWidth(IObjectReference _obj, uint value) { }
    }
}
