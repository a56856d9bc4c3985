// Stands in for the native Core3D_WinRT engine's ABI helpers (IGridBuffer): the native component
// is not in the source, so every call answers that the engine is absent (empty arrays, zero sizes).
using System;
using WinRT;

namespace ABI.Core3D_WinRT
{
    internal static class IGridBuffer
    {
    }

    internal static class IGridBufferMethods
    {
        public static Guid IID { get; } = new Guid("114CA954-738B-500C-9828-3C490E659A57");

        public static uint[] get_Data(IObjectReference _obj) => Array.Empty<uint>();
        public static void set_Data(IObjectReference _obj, uint[] value) { }
        public static uint get_Depth(IObjectReference _obj) => 0;
        public static void set_Depth(IObjectReference _obj, uint value) { }
        public static uint get_Height(IObjectReference _obj) => 0;
        public static void set_Height(IObjectReference _obj, uint value) { }
        public static uint get_Width(IObjectReference _obj) => 0;
        public static void set_Width(IObjectReference _obj, uint value) { }
        public static float[] get_World(IObjectReference _obj) => Array.Empty<float>();
        public static void set_World(IObjectReference _obj, float[] value) { }
    }
}
