/*
 * Encodes Photon Workshop content: a 16-bit thumbnail, layers as one-bit anti-aliasing passes or
 * as 16 grey levels, and the full serialized file. Each layer encoder scans the pixels and flushes
 * the current run into a state struct passed by ref whenever the value changes. It flushes once
 * more at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class PhotonWorkshopHelper
    {
        /// <summary>
        /// Packs each pixel as RGB565, with red in bits 0-4, green in bits 5-10 and blue in bits
        /// 11-15, written low byte first. The buffer size comes from Width and Height, while the
        /// loop runs to Data.Length / BytesPerPixel, so these two counts must agree.
        /// </summary>
        public static byte[] EncodeThumbnail(SoftwareImage4 img)
        {
            var data = new byte[img.Width * img.Height * 2];
            for (var index = 0; index < img.Data.Length / img.BytesPerPixel; index++)
            {
                var i = index * img.BytesPerPixel;
                byte r = img.Data[i];
                byte g = img.Data[i + 1];
                byte b = img.Data[i + 2];
                var red = (ushort)(r >> 3);
                var green = (ushort)(g >> 2);
                var blue = (ushort)(b >> 3);
                var px = (ushort)((blue << 11) | (green << 5) | (red));

                long indata = ((long)index) * 2;
                data[indata] = (byte)px;
                data[indata + 1] = (byte)(px >> 8);
            }

            return data;
        }

        /// <summary>
        /// Concatenates one thresholded pass per anti-aliasing level, lowest threshold first. An
        /// aaLevel of 0 returns an empty array.
        /// </summary>
        public static byte[] EncodeLayer(byte[] image, uint aaLevel, byte maxSequenceLength = 0x7F)
        {
            var ret = new List<byte>();

            for (byte aaIndex = 0; aaIndex < aaLevel; aaIndex++)
            {
                ret.AddRange(EncodeSingleLayerPws(image, aaIndex, aaLevel, maxSequenceLength));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// The threshold is 255 * (currAa + 1) / aaLevel in integer math. With aaLevel 4 the passes
        /// use 63, 127, 191 and 255, and with aaLevel 1 only pixels equal to 255 count as white.
        /// The first pixel is counted before the loop, which is why scanning starts at index 1.
        /// </summary>
        public static byte[] EncodeSingleLayerPws(byte[] image, uint currAa, uint aaLevel, uint maxSequenceLength = 0x7F)
        {
            MethodData enc;
            enc.maxSequenceLength = maxSequenceLength;
            enc.encoded = new List<byte>();

            var pixelTreshold = (byte)(255 * (currAa + 1) / aaLevel);

            enc.isInitialPixelWhile = image.First() >= pixelTreshold;
            enc.seqLength = 1;

            for (uint i = 1; i < image.Length; i++)
            {
                bool isWhite = image[i] >= pixelTreshold;
                if (enc.isInitialPixelWhile != isWhite)
                {
                    EncodeSeq(ref enc);
                    enc.isInitialPixelWhile = isWhite;
                }

                enc.seqLength++;
            }

            EncodeSeq(ref enc);

            return enc.encoded.ToArray();
        }

        /// <summary>
        /// Reduces pixels to 16 grey levels (byte &gt;&gt; 4). An empty image throws in First().
        /// </summary>
        public static byte[] EncodeSingleLayerPw0(byte[] image)
        {
            EncodeMethodData enc;
            enc.encoded = new List<byte>();
            enc.initialPixelVal = (image.First() >> 4);
            enc.seqLength = 0;

            foreach (var px in image)
            {
                int pxColor = px >> 4;
                if (enc.initialPixelVal != pxColor)
                {
                    EncodeSeqPw0(ref enc);
                    enc.initialPixelVal = pxColor;
                }

                enc.seqLength++;
            }

            EncodeSeqPw0(ref enc);

            var encoded = enc.encoded.ToArray();
            return encoded;
        }

        /// <summary>
        /// CompleteParameters is called before writing. All layer definitions are written first,
        /// then all layer image blobs.
        /// </summary>
        public static byte[] Serialize(PhotonWorkshopFile photon)
        {
            photon.CompleteParameters();
            var fileStream = new MemoryStream();
            using (var writer = new BinaryWriter(fileStream))
            {
                photon.Meta.Export(writer);
                photon.Header.Export(writer);
                photon.Preview.Export(writer);
                writer.Write(photon.Preview.Data);
                photon.LayerDefinition.Export(writer);

                foreach (var layerParam in photon.LayerDefinition.Layers)
                {
                    layerParam.Export(writer);
                }

                foreach (var layer in photon.LayerImage.Data)
                {
                    writer.Write(layer);
                }
            }

            return fileStream.ToArray();
        }

        /// <summary>
        /// Each byte is the run length plus 0x80 for white, and runs are split at
        /// maxSequenceLength. The default 0x7F keeps the length out of the flag bit. Example: 300
        /// white pixels give FF FF AE.
        /// </summary>
        private static void EncodeSeq(ref MethodData p_enc)
        {
            byte initVal = p_enc.isInitialPixelWhile ? (byte)0x80 : (byte)0;
            while (p_enc.seqLength != 0)
            {
                var run = Math.Min(p_enc.seqLength, p_enc.maxSequenceLength);
                p_enc.encoded.Add((byte)(initVal + run));
                p_enc.seqLength -= run;
            }
        }

        /// <summary>
        /// Levels 0 and 15 use two big-endian bytes, with the level in the top 4 bits and a count
        /// up to 4095. Other levels use one byte, with the level in the high nibble and a count up
        /// to 15. Example: 5000 pixels of level 15 give FF FF F3 89, and 20 pixels of level 8 give
        /// 8F 85.
        /// </summary>
        private static void EncodeSeqPw0(ref EncodeMethodData p_enc)
        {
            if (p_enc.initialPixelVal == 0 || p_enc.initialPixelVal == 15)
            {
                while (p_enc.seqLength != 0)
                {
                    var run = (int)Math.Min(p_enc.seqLength, 4095);
                    var enc = (ushort)(((p_enc.initialPixelVal) << 12) | run);
                    p_enc.encoded.Add((byte)(enc >> 8));
                    p_enc.encoded.Add((byte)(enc));
                    p_enc.seqLength -= (uint)run;
                }
            }
            else
            {
                while (p_enc.seqLength != 0)
                {
                    var run = (int)Math.Min(p_enc.seqLength, 15);
                    p_enc.encoded.Add((byte)(((p_enc.initialPixelVal) << 4) | run));
                    p_enc.seqLength -= (uint)run;
                }
            }
        }

        private struct MethodData
        {
            public bool isInitialPixelWhile;
            public uint seqLength;
            public uint maxSequenceLength;
            public List<byte> encoded;
        }

        private struct EncodeMethodData
        {
            public int initialPixelVal;
            public ulong seqLength;
            public List<byte> encoded;
        }
    }
}
