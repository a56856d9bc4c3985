/*
 * Base class for binary file sections. Subclasses write themselves in Export, and Size measures a
 * section by exporting it into a scratch stream, so Export has to write the same bytes on every
 * call. The helpers write fixed-width ASCII strings and big-endian numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public abstract class ExportableData
    {
        /// <summary>
        /// Truncates or zero-pads the string to exactly len bytes. For example, "ab" with len 4
        /// writes 61 62 00 00.
        /// </summary>
        protected static void WriteString(BinaryWriter stream, string str, int len)
        {
            var bytes = Encoding.ASCII.GetBytes(str);
            stream.Write(bytes, 0, Math.Min(bytes.Length, len));
            if (bytes.Length >= len)
            {
                return;
            }

            for (var i = bytes.Length; i < len; i++)
            {
                stream.Write((byte)0);
            }
        }

        public uint Size()
        {
            using var memoryStream = new MemoryStream();
            using var binaryWriter = new BinaryWriter(memoryStream);
            Export(binaryWriter);
            return (uint)memoryStream.ToArray().Length;
        }

        public abstract void Export(BinaryWriter stream);
   
        protected static byte[] ToBigEndian(byte[] val)
            => BitConverter.IsLittleEndian ? val.Reverse().ToArray() : val;

        protected static void WriteInBigEndian(BinaryWriter stream, uint val)
           => WriteInBigEndianIntern(stream, BitConverter.GetBytes(val));

        protected static void WriteInBigEndian(BinaryWriter stream, ushort val)
            => WriteInBigEndianIntern(stream, BitConverter.GetBytes(val));

        protected static void WriteInBigEndian(BinaryWriter stream, double val)
            => WriteInBigEndianIntern(stream, BitConverter.GetBytes(val));

        /// <summary>
        /// Reverses BitConverter's host-order bytes only on little-endian machines, so the output
        /// is big-endian on every host.
        /// </summary>
        private static void WriteInBigEndianIntern(BinaryWriter stream, byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }
            stream.Write(bytes);
        }
    }
}
