/*
 * Lets a float's 32 bits be read as an unsigned int and back through two fields overlaid at offset
 * 0; writing one field rewrites the other.
 */
using System.Runtime.InteropServices;

namespace Dental.Utils.Core
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Float2UInt
    {
        [FieldOffset(0)] public float FloatValue;
        [FieldOffset(0)] public uint UInt32Bits;

        public Float2UInt(float f)
        {
            UInt32Bits = 0;
            FloatValue = f;
        }

        public Float2UInt(uint u)
        {
            FloatValue = 0;
            UInt32Bits = u;
        }
    }
}
