using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Dental.Utils.Graphics
{
	/// <summary>
	/// Loads images for display and keeps them in per-process caches keyed by string hash codes, so
	/// equal sources are decoded only once.
	/// </summary>
	public static class BitmapHelper
	{
		/// <summary>
		/// Base64 sources and file or URI sources are cached apart.
		/// </summary>
		private static readonly ConcurrentDictionary<int, ImageSource> ImageCacheBase64 = new();
		private static readonly ConcurrentDictionary<int, ImageSource> ImageCacheFiles = new();
		/// <summary>
		/// Maps each scaled cache key back to the hash of its unscaled source, so that Invalidate
		/// can also drop the scaled copies.
		/// </summary>
		private static readonly ConcurrentDictionary<int, int> Related = new();
		public static async Task<ImageSource> GetImageAsync(string src, int? scaleTo = null)
		{
			int hash = src.GetHashCode();

			if (scaleTo != null)
			{
				int oldCode = hash;
				// Mixes the target size into the key, so one source scaled to 64 and to 128 gets
				// two separate cache entries.
				hash = (hash * 397) ^ scaleTo.Value.GetHashCode();
				Related.TryAdd(hash, oldCode);
			}

			var cache = ImageCacheBase64;

			// Image path can either be a remote URL
			// or a local file:
			var asURI = DataStorage.IsURI(src) || Legacy.IsPathRooted(src);
			// A rooted path or URI is only treated as a file when a codec matches its extension;
			// any other string is decoded as Base64.
			if (asURI)
			{
				// Verify that the file is an image:
				var codec = ImageFormats.Instance.GetCodec(src);
				asURI = codec != null;
			}

			// Some optimization to use a different cache, when local files are concerned
			if (asURI)
				cache = ImageCacheFiles;

			if (cache.TryGetValue(hash, out var result))
				return result;

			// Remote URIs are left for BitmapImage to load, which has to be created on the UI
			// thread.
			if (asURI && DataStorage.IsURI(src))
			{
				var def = new Uri(src);

				var bitmap = await AsyncTasks.RunInUIAsync(() => new BitmapImage(def)
				{
					CreateOptions = BitmapCreateOptions.None
				});

				// Cache the bitmap:
				cache.AddOrUpdate(hash, bitmap, (_, _) => bitmap);
				return bitmap;
			}
			else
			{
				byte[] content;
				if (asURI && Legacy.IsPathRooted(src))
				{
					var f = await LTSFile.TryGetFileFromPathAsync(src);
					// A file that can't be found gives empty content, and the byte overload then
					// returns null without caching anything.
					content = f == null ? new byte[0] : await DataStorage.ReadBinaryFileAsync(f);
				}
				else
					content = System.Convert.FromBase64String(src);

				return await GetImageAsync(content, hash, cache, scaleTo);
			}
		}

		/// <summary>
		/// Drops the cached file image for a source and every scaled copy recorded in Related;
		/// Base64 entries are left in place.
		/// </summary>
		public static void Invalidate(string src)
		{
			var hash = src.GetHashCode();

			ImageCacheFiles.TryRemove(hash, out _);
			ImageCacheFiles.TryRemove(src.ToLowerInvariant().GetHashCode(), out _);

			// Related stores scaled key to source key, so here oldCode is the scaled key and code
			// the source hash.
			foreach (var (oldCode, code) in Related)
			{
				if (code == hash)
					ImageCacheFiles.TryRemove(oldCode, out _);
			}
		}

		/// <summary>
		/// Loads the selected image in XAML
		/// </summary>
		public static async Task<ImageSource> GetImageAsync(LTSFile file)
		{
			var path = file.Path;
			// File paths are lower-cased before hashing so that paths differing only in case share
			// one cache entry; the string overload does not do this.
			int hash = path.ToLowerInvariant().GetHashCode();

			if (ImageCacheFiles.TryGetValue(hash, out var result))
				return result;

			return await GetImageAsync(
				content: await DataStorage.ReadBinaryFileAsync(file),
				hash, ImageCacheFiles);
		}

		/// <summary>
		/// Loads the selected image in XAML
		/// </summary>
		public static async Task<ImageSource> GetImageAsync(StorageFile file)
		{
			var path = file.Path;
			int hash = path.ToLowerInvariant().GetHashCode();

			if (ImageCacheFiles.TryGetValue(hash, out var result))
				return result;

			return await GetImageAsync(
				content: await Legacy.ReadBinaryFileAsync(file),
				hash, ImageCacheFiles);
		}

		private static async Task<ImageSource> GetImageAsync(byte[] content, int hash, ConcurrentDictionary<int, ImageSource> dst, int? scaleTo = null)
		{
			if (content == null || content.Length == 0)
				return null;

			// The decoded pixels are copied into a WriteableBitmap unconverted, so they must
			// already be in the byte order the bitmap expects.
			using var img = SKBitmap.Decode(content);

			// Downscale the image (if need be)
			var hdl = img;
			try
			{
				if (scaleTo != null)
				{
					// Keeps the aspect ratio with the longer side set to scaleTo; 400x800 scaled
					// to 100 gives 50x100.
					var nwidth = img.Width < img.Height ? ((scaleTo.Value * img.Width) / img.Height) : scaleTo.Value;
					var nheight = img.Width < img.Height ? scaleTo.Value : ((scaleTo.Value * img.Height) / img.Width);

					hdl = new(nwidth, nheight, img.ColorType, img.AlphaType, img.ColorSpace);
					img.ScalePixels(hdl, new SKSamplingOptions(SKCubicResampler.Mitchell));
				}

				// Create the writable bitmap
				var bitmap = await AsyncTasks.RunInUIAsync(() =>
				{
					var result = new WriteableBitmap(hdl.Width, hdl.Height);
					hdl.Bytes.CopyTo(result.PixelBuffer);

					return result;
				});

				dst.AddOrUpdate(hash, bitmap, (oldCode, oldBitmap) => bitmap);
				return bitmap;
			}
			finally
			{
				// Only a scaled copy is disposed here; the decoded image itself is released by its
				// using declaration.
				if (hdl != img)
					hdl.Dispose();
			}
		}


		/// <summary>
		/// Converts a SkiaSharp image into a WinUI bitmap source
		/// </summary>
		public static async Task<ImageSource> GetImageAsync(SKBitmap img)
		{
			// Create the writable bitmap
			var bitmap = await AsyncTasks.RunInUIAsync(() =>
			{
				var result = new WriteableBitmap(img.Width, img.Height);
				img.Bytes.CopyTo(result.PixelBuffer);

				return result;
			});
			return bitmap;
		}


		/// <summary>
		/// Converts a SkiaSharp image into a WinUI bitmap source
		/// </summary>
		public static async Task SetImageAsync(SKBitmap img, Action<ImageSource> act)
		{
			// Create the writable bitmap
			await AsyncTasks.RunInUIAsync(() =>
			{
				var result = new WriteableBitmap(img.Width, img.Height);
				img.Bytes.CopyTo(result.PixelBuffer);

				act((ImageSource)result);
			});
		}




		/// <summary>
		/// Converts a SkiaSharp image into a WinUI bitmap source
		/// </summary>
		public static void SetImage(SKBitmap img, Action<ImageSource> act)
		{
			// Create the writable bitmap
			var result = new WriteableBitmap(img.Width, img.Height);
			// Unlike the async variants, this runs on the caller's thread, so it must be called
			// from the UI thread.
			img.Bytes.CopyTo(result.PixelBuffer);

			act((ImageSource)result);
		}



		/// <summary>
		/// Scales down an image to something more managable: ~500000 bytes
		/// </summary>
		public static byte[] Shrink(byte[] content)
		{
			// This is the desired maximum image file size we'd like to end up with:
			var desiredSize = 500_000f;

			// Is the image already of this size, or smaller?
			if (content is not null and { Length: > 0 } && desiredSize < content.Length)
			{
				// Calculate the new proportion
				var ratio = desiredSize / content.Length;

				// Use SkiaSharp for this:
				using var img = SKBitmap.Decode(content);

				var nWidth = (int)(img.Width * ratio);
				var nHeight = (int)(img.Height * ratio);

				using var scaledBitmap = new SKBitmap(nWidth, nHeight, img.ColorType, img.AlphaType, img.ColorSpace);
				img.ScalePixels(scaledBitmap, new SKSamplingOptions(SKCubicResampler.Mitchell));
				// The result is always PNG, whatever format the input had.
				using var data = scaledBitmap.Encode(SKEncodedImageFormat.Png, quality: 100);

				return data.ToArray();
			}
			else
			{
				// Already smaller than the desired size
				return content;
			}
		}
	}

	public class BitmapInfo
	{
		public uint Width { get; set; }
		public uint Height { get; set; }
		public double DPIX { get; set; }
		public double DPIY { get; set; }

		public ulong BufferSize { get; set; }


		/// <summary>
		/// Gives only the decode sizes set on the image; DPI and buffer size stay zero.
		/// </summary>
		public static BitmapInfo GetFrom(BitmapImage image) => new BitmapInfo()
		{
			Width = (uint)image.DecodePixelWidth,
			Height = (uint)image.DecodePixelHeight
		};

		public static async Task<BitmapInfo> GetFrom(LTSFile file)
		{
			var content = await DataStorage.ReadBinaryFileAsync(file, true, false);
			using MemoryStream ms = new(content);

			using IRandomAccessStream ras = ms.AsRandomAccessStream();
			var d = await BitmapDecoder.CreateAsync(ras);

			return new BitmapInfo()
			{
				Width = d.PixelWidth,
				Height = d.PixelHeight,
				DPIX = d.DpiX,
				DPIY = d.DpiY,
				BufferSize = (ulong)ms.Length
			};
		}

		public override string ToString()
		{
			return "Height: " + Height.ToString()
				 + "  Width: " + Width.ToString()
				 + "  DPIX: " + DPIX.ToString()
				 + "   DPIY: " + DPIY.ToString()
				 + "   Size: " + BufferSize.ToString();
		}
	}
}
