/*
 * Lets a float's 32 bits be read as an int and back, since both fields share offset 0; each
 * constructor zeroes the other field first so every field is assigned.
 */
using System.Runtime.InteropServices;

namespace Dental.Utils.Core
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Float2Int
    {
        [FieldOffset(0)] public float FloatValue;
        [FieldOffset(0)] public int Int32Bits;

        public Float2Int(float f)
        {
            Int32Bits = 0;
            FloatValue = f;
        }

        public Float2Int(int u)
        {
            FloatValue = 0;
            Int32Bits = u;
        }
    }
}
