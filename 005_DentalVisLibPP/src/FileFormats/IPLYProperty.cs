/*
 * Contract for one property of a PLY element, read and written as text or as binary. The readers
 * take the read position by ref, so an implementation can advance it for the next property.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Dental.VisLibPP.FileFormats
{
    public interface IPLYProperty
    {
        string Name { get; set; }
        int ItemSize { get; set; }
        int IndexSize { get; set; }

        Type ItemType { get; }
        Type IndexType { get; }

        void FromText(string[] s, ref int idx);
        void ToText(StringBuilder sb);

        void FromBinary(byte[] array, ref int idx);
        void ToBinary(List<byte> dst);
    }
}
