/*
 * Extension helpers that move pixel data between DirectX textures, byte buffers, images and files.
 * Reading downloads a texture's 32-bit pixels and splits each one into four bytes in blue, green,
 * red, alpha order. Those bytes can then be wrapped in a SoftwareImage4 and written out as an
 * image file. Loading goes the other way: it decodes a file to BGRA bytes and premultiplies colour
 * where a channel exceeds alpha. It then packs each pixel into one int, stores the result in a
 * process-wide cache keyed by the lower-cased path, and uploads it to a new texture.
 */
using System;
using System.Collections.Concurrent;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.DirectX._2D;
using Vortice.Mathematics;
using Dental.Utils;

namespace Dental.VisLibPP
{
	public static partial class Extensions
	{
		public static Vector3 NormalizeVector(this Vector3 v) => Extensions2.PatchedNormalize(v);
		public static Vector2 NormalizeVector(this Vector2 v) => Extensions2.PatchedNormalize(v);


		/// <summary>
		/// Output must hold at least w*h*4 bytes, because the pointer writes are not
		/// bounds-checked. The int is split low byte first, so the pixel 0x80FF2010 becomes the
		/// bytes 0x10, 0x20, 0xFF, 0x80.
		/// </summary>
		public unsafe static void ReadTexture(this DX_Texture2D<int> src, int w, int h, byte[] output)
		{
			if (src == null) return;
			if (src.Invalid) return;
			var pi = new int[w * h]; src.Download(pi);
			int j = 0;
			fixed (int* dpi = pi)
				fixed (byte* doutput = output)
				{
					for (int i = 0; i < w * h; i++)
					{
						var v = dpi[i];//bgra
						doutput[j++] = (byte)(v & 0xff);           //b
						doutput[j++] = (byte)((v >> 8) & 0xff);    //g
						doutput[j++] = (byte)((v >> 16) & 0xff);   //r
						doutput[j++] = (byte)((v >> 24) & 0xff);   //a
					}
				}
		}

		public static byte[] ReadTexture(this DX_Texture2D<int> src)
		{
			if (src == null) return null;
			if (src.Invalid) return null;
			var output = new byte[src.W * src.H * 4];
			src.ReadTexture(src.W, src.H, output);
			return output;
		}

		public static SoftwareImage4 ConvertTexture(this DX_Texture2D<int> src)
		{
			if (src == null) return null;
			if (src.Invalid) return null;
			return new SoftwareImage4(src.ReadTexture(), src.W, src.H);
		}

		/// <summary>
		/// Every occurrence of "missing: " is removed from the lower-cased file name. A null or
		/// invalid texture writes nothing.
		/// </summary>
		public static async Task SaveTextureAsync(this DX_Texture2D<int> src, LTSFolder dst, string f)
		{
			var image = src.ConvertTexture();
			if (image == null) return;
			await ImageFormats.Instance.WriteRGBAImageAsync(image, dst, f.ToLowerInvariant().Replace("missing: ", string.Empty), false);
		}

		/// <summary>
		/// Shared across threads. It maps a lower-cased path to width, height, packed pixels and
		/// transparency state, and each load replaces any earlier entry for the same path.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Tuple<int, int, int[], ETernary>> TextureCache = new ConcurrentDictionary<string, Tuple<int, int, int[], ETernary>>();
		public static async Task<DX_Texture2D<int>> LoadTextureAsync(this DX_Device device, string fullPath)
		{
			var lfile = await LTSFile.TryGetFileFromPathAsync(fullPath);
			if (lfile == null) return null;

			var rawData = await DataStorage.ReadBinaryFileAsync(lfile);
			// Stays Maybe while every pixel is fully opaque and becomes Yes at the first alpha
			// below 255.
			var hasTransparency = ETernary.Maybe;
			var bgra = ImageFormats.Instance.GetBGRAImage(rawData);
			if (bgra == null) return null;

			var buffer = bgra.Data;
			var W = bgra.Width;
			var H = bgra.Height;
			var pixels = new int[W * H];

			var k = 0;
			for (var i = 0; i < W * H; i++)
			{
				var b1 = (uint)buffer[k + 0];
				var g1 = (uint)buffer[k + 1];
				var r1 = (uint)buffer[k + 2];
				var a = (uint)buffer[k + 3];

				if (a != 255)
				{
					hasTransparency = ETernary.Yes;

					// Scales colour only when a channel exceeds alpha, so data that is already
					// premultiplied passes through unchanged. Example: r=200, a=128 gives
					// 200*128/255 = 100 in integer arithmetic.
					if (r1 > a || g1> a|| b1 > a)
					{
						r1 *= a;
						r1  /= 255;
						g1 *= a;
						g1 /= 255;
						b1 *= a;
						b1 /= 255;
					}

				}

				// Packed as ARGB. From the lowest byte up this reads B, G, R, A, which on a
				// little-endian machine matches the B8G8R8A8_UNorm layout used below.
				pixels[i] = (int)((a << 24) | (r1 << 16) | (g1 << 8) | b1);
				k += 4;
			}

			var cache = new Tuple<int, int, int[], ETernary>(W, H, pixels, hasTransparency);
			// The update delegate ignores the old entry, so the newest decode always wins.
			TextureCache.AddOrUpdate(fullPath.ToLowerInvariant(), cache, (s, ints) => cache);

			var bitmap = new DX_Texture2D<int>(device.IC, Vortice.DXGI.Format.B8G8R8A8_UNorm, W, H, false);
			bitmap.Upload(pixels);
			bitmap.HasTransparency = hasTransparency;
			return bitmap;
		}

		public static void Swap<T>(ref T x, ref T y)
		{
			var t = x;
			x = y;
			y = t;
		}
	}
}
