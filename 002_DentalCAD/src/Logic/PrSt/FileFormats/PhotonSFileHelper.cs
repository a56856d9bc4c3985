/*
 * Produces Photon S file content. EncodeLayer turns an 8-bit layer bitmap into one-bit run bytes.
 * Serialize writes the header, the thumbnail and the layer header, then each layer's header
 * directly followed by its data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;

namespace Dental.CAD.Logic.PrSt.FileFormats
{
    public class PhotonSFileHelper
    {
        /// <summary>
        /// GetPixelBit reduces each pixel to one bit, so any value of 128 or more counts as lit. An
        /// empty image throws in First().
        /// </summary>
        public static byte[] EncodeLayer(byte[] image)
        {
            EncodeMethodData enc;
            enc.encoded = new List<byte>();
            enc.initialPixelVal = GetPixelBit(image.First());
            enc.seqLen = 0;

            foreach (var p in image)
            {
                byte bit = GetPixelBit(p);
                if (enc.initialPixelVal != bit)
                {
                    EncodeSeq(ref enc);
                    enc.initialPixelVal = bit;
                }
                enc.seqLen++;
            }

            EncodeSeq(ref enc);

            return enc.encoded.ToArray();
        }

        public static byte[] Serialize(PhotonSFile photon)
        {
            var fileStream = new MemoryStream();
            using (var writer = new BinaryWriter(fileStream))
            {
                photon.Header.Export(writer);
                writer.Write(photon.Thumbnail);
                photon.LayerHeader.Export(writer);

                foreach (var layer in photon.LayerHeader.Layers)
                {
                    layer.Export(writer);
                    writer.Write(layer.Data);
                }
            }

            return fileStream.ToArray();
        }

        internal static byte GetPixelBit(byte pixel)
        {
            return (byte)(pixel >> 7);
        }

        /// <summary>
        /// Runs longer than 128 pixels are split into several bytes. Each byte holds the pixel bit
        /// in bit 0 and (length - 1) with its seven bits reversed into bits 7 to 1. Example: three
        /// lit pixels give length - 1 = 2, which lands in bit 6, so the byte is 0x41. A run of 130
        /// lit pixels gives FF then 81.
        /// </summary>
        private static void EncodeSeq(ref EncodeMethodData p_enc)
        {
            while (p_enc.seqLen != 0)
            {
                var seqRaw = Math.Min(p_enc.seqLen, 128);
                p_enc.seqLen -= seqRaw;

                seqRaw--;
                var seq = (byte)((seqRaw & 0x01) << 7 | (seqRaw & 0x02) << 5 | (seqRaw & 0x04) << 3 | (seqRaw & 0x08) << 1 | (seqRaw & 0x10) >> 1 | (seqRaw & 0x20) >> 3 | (seqRaw & 0x40) >> 5);

                p_enc.encoded.Add((byte)(seq | p_enc.initialPixelVal));
            }
        }

        private struct EncodeMethodData
        {
            public ulong seqLen;
            public List<byte> encoded;
            public byte initialPixelVal;
        }
    }
}
