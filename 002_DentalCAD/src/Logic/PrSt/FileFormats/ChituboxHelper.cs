/*
 * Builds the bytes of a Chitubox print file. It run-length encodes preview images and layer
 * bitmaps, scrambles each layer with a key-driven XOR stream, and writes all sections in file
 * order. EncodePreview and EncodeCtb each keep their state in a private struct passed by ref to
 * helpers that flush one run at a time. EncodeCtb encrypts its bytes before returning them, and
 * Serialize expects that encoded data to be stored on the file object already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class ChituboxHelper
    {
        /// <summary>
        /// Packs each pixel into 15 bits, with blue in bits 11-15, green in bits 6-10 and red in
        /// bits 0-4, which leaves bit 5 free to flag a run. Only the first three bytes of each
        /// pixel are read.
        /// </summary>
        public static byte[] EncodePreview(SoftwareImage4 img)
        {
            MethodData enc;
            enc.encoded = new List<byte>();
            enc.sequenceLength = 0;
            // Because the state starts at color 0 with length 0, leading pixels of color 0 are
            // counted as an ordinary run. A different first pixel flushes an empty run, which
            // writes nothing.
            enc.prevColor = 0;

            for (var index = 0; index < img.Data.Length / img.BytesPerPixel; index++)
            {
                var i = index * img.BytesPerPixel;
                byte r = img.Data[i];
                byte g = img.Data[i + 1];
                byte b = img.Data[i + 2];
                var red = (ushort)(r >> 3);
                var green = (ushort)(g >> 3);
                var blue = (ushort)(b >> 3);
                var currentColor = (ushort)((blue << 11) | (green << 6) | red);
                if (currentColor == enc.prevColor)
                {
                    enc.sequenceLength++;
                    // Flushing at 4095 keeps the stored count (length - 1) inside 12 bits. The
                    // reset to 0 makes the next equal pixel start a fresh run of the same color.
                    if (enc.sequenceLength == 4095)
                    {
                        EncodeSeqAndColor(ref enc);
                        enc.sequenceLength = 0;
                    }
                }
                else
                {
                    EncodeSeqAndColor(ref enc);
                    enc.prevColor = currentColor;
                    enc.sequenceLength = 1;
                }
            }

            EncodeSeqAndColor(ref enc);
            return enc.encoded.ToArray();
        }

        /// <summary>
        /// Works on 7-bit values (byte &gt;&gt; 1), so bit 7 of each written value byte is free to
        /// mark a run. An empty image throws in First().
        /// </summary>
        public static byte[] EncodeCtb(byte[] image, uint eKey, uint layerIndex)
        {
            CtbMethodData enc;
            enc.encoded = new List<byte>();
            enc.initialPixelVal = (image.First() >> 1);
            enc.seqLength = 0;

            foreach (var px in image)
            {
                int pxColor = px >> 1;
                if (enc.initialPixelVal != pxColor)
                {
                    EncodeSeqCtbV5(ref enc);
                    enc.initialPixelVal = pxColor;
                }

                enc.seqLength++;
            }

            EncodeSeqCtbV5(ref enc);

            var data = enc.encoded.ToArray();
            EncryptLayer(data, eKey, layerIndex);
            return data;
        }

        /// <summary>
        /// XORs data in place with a 32-bit stream, using its bytes least significant first. The
        /// stream starts from a value built from initVec and the key step, and the step is added
        /// after every fourth byte. Running the method again with the same key and index restores
        /// the input. A key of 0 returns at once and leaves data unchanged.
        /// </summary>
        private static void EncryptLayer(byte[] data, uint key, uint initVec)
        {
            if (key == 0)
            {
                return;
            }

            // Both products wrap modulo 2^32 under default unchecked arithmetic.
            var xorKey = key * 0x2D83CDACu + 0xD8A83423u;
            var curXorKey = ((initVec * 0x1E1530CDu) + 0xEC3D47CDu) * xorKey;
            for (var i = 0; i < data.Length; i++)
            {
                var index = i % 4;
                data[i] = (byte)(data[i] ^ (curXorKey >> (8 * index)));
                if (index == 3)
                {
                    curXorKey += xorKey;
                }
            }
        }

        /// <summary>
        /// Sections are written back to back, so this order is the file layout. It runs headers and
        /// configs, then the machine type bytes, then each preview header followed by its data,
        /// then every layer header, then every layer's data in the same order. ComputeParameters is
        /// called before anything is written.
        /// </summary>
        public static byte[] Serialize(ChituboxFile chitubox)
        {
            chitubox.ComputeParameters();
            var fileStream = new MemoryStream();
            using (var writer = new BinaryWriter(fileStream))
            {
                chitubox.Header.Export(writer);
                chitubox.PrintingConfig.Export(writer);
                chitubox.MachineConfig.Export(writer);
                writer.Write(chitubox.MachineConfig.GetEncodedMachineType());
                chitubox.SmallPreview.Export(writer);
                writer.Write(chitubox.SmallPreview.Data);
                chitubox.LargePreview.Export(writer);
                writer.Write(chitubox.LargePreview.Data);

                foreach (var section in chitubox.LayerTable)
                {
                    section.Export(writer);
                }

                foreach (var section in chitubox.LayerTable)
                {
                    writer.Write(section.Data);
                }
            }

            // ToArray still works after the using block has closed the MemoryStream.
            return fileStream.ToArray();
        }

        /// <summary>
        /// A single pixel is written as its color with bit 5 cleared. A longer run is written as
        /// the color with bit 5 set, followed by (length - 1) with bits 12-13 set, each value as
        /// two little-endian bytes. Example: three pixels of color 0x0401 give 21 04 02 30. A
        /// length of 0 writes nothing.
        /// </summary>
        private static void EncodeSeqAndColor(ref MethodData p_enc)
        {
            if (p_enc.sequenceLength == 1)
            {
                CtbAdd(p_enc.prevColor & ~0x20, ref p_enc);
            }
            else if (p_enc.sequenceLength > 1)
            {
                CtbAdd(p_enc.prevColor | 0x20, ref p_enc);
                CtbAdd((p_enc.sequenceLength - 1) | 0x3000, ref p_enc);
            }
        }

        /// <summary>
        /// Writes the value byte, with bit 7 set when the run is longer than one pixel, then the
        /// length in 1 to 4 bytes whose leading bits (0, 10, 110, 1110) give the width. Example:
        /// 200 pixels of value 127 give FF 80 C8. Longer runs are split across loop passes.
        /// </summary>
        private static void EncodeSeqCtbV5(ref CtbMethodData p_enc)
        {
            while (p_enc.seqLength != 0)
            {
                var rep = (uint)Math.Min(p_enc.seqLength, 268435455);
                if (rep == 1)
                {
                    p_enc.encoded.Add((byte)p_enc.initialPixelVal);
                }
                else
                {
                    p_enc.encoded.Add((byte)(p_enc.initialPixelVal | 0x80));
                    if (rep < 128)
                    {
                        p_enc.encoded.Add((byte)rep);
                    }
                    else if (rep < 16384)
                    {
                        p_enc.encoded.Add((byte)((rep >> 8) | 0x80));
                        p_enc.encoded.Add((byte)rep);
                    }
                    else if (rep < 2097152)
                    {
                        p_enc.encoded.Add((byte)((rep >> 16) | 0xC0));
                        p_enc.encoded.Add((byte)(rep >> 8));
                        p_enc.encoded.Add((byte)rep);
                    }
                    else if (rep < 268435456)
                    {
                        p_enc.encoded.Add((byte)((rep >> 24) | 0xE0));
                        p_enc.encoded.Add((byte)(rep >> 16));
                        p_enc.encoded.Add((byte)(rep >> 8));
                        p_enc.encoded.Add((byte)(rep));
                    }
                }

                p_enc.seqLength -= rep;
            }
        }

        /// <summary>
        /// Writes the low byte and then the high byte, and drops any bits above 15.
        /// </summary>
        private static void CtbAdd(int val, ref MethodData p_enc)
        {
            p_enc.encoded.Add((byte)val);
            p_enc.encoded.Add((byte)(val >> 8));
        }

        private struct MethodData
        {
            public List<byte> encoded;
            public int sequenceLength;
            public ushort prevColor;
        }

        private struct CtbMethodData
        {
            public ulong seqLength;
            public List<byte> encoded;
            public int initialPixelVal;
        }
    }
}
