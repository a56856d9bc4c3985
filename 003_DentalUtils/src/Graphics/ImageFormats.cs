using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;
using SkiaSharp;
using Windows.Graphics.Imaging;

namespace Dental.Utils.Graphics
{
	/// <summary>
	/// Codec over an in-memory stream. A codec with UseBuiltin set has the platform's bitmap encoder
	/// (picked by its codec ID) write the pixels; the others write the bytes their Encode gives.
	/// </summary>
	internal abstract class ImageCodecImpl : ImageCodec<MemoryStream>
	{
		public readonly Guid CodecID;

		protected ImageCodecImpl(string extension, string[] additionalExtensions = null, Guid codecID = default)
			: base(extension, additionalExtensions)
		{
			CodecID = codecID;
		}

		protected override Task EncodeBGRAAsync(SoftwareImage4 image, MemoryStream output, bool fast) =>
			UseBuiltin ? EncodeBuiltinAsync(image, BitmapPixelFormat.Bgra8, output) : base.EncodeBGRAAsync(image, output, fast);

		protected override Task EncodeRGBAAsync(SoftwareImage4 image, MemoryStream output, bool fast) =>
			UseBuiltin ? EncodeBuiltinAsync(image, BitmapPixelFormat.Rgba8, output) : base.EncodeRGBAAsync(image, output, fast);

		private async Task EncodeBuiltinAsync(SoftwareImage4 image, BitmapPixelFormat format, MemoryStream output)
		{
			var encoder = await BitmapEncoder.CreateAsync(CodecID, output.AsRandomAccessStream());
			encoder.SetPixelData(format, BitmapAlphaMode.Straight, (uint)image.Width, (uint)image.Height, 96, 96, image.Data);
			await encoder.FlushAsync();
		}

		protected override void WriteBytes(MemoryStream output, SoftwareImagePNG result) => output.Write(result.Data, 0, result.Data.Length);

		protected override byte[] ReadBytes(MemoryStream s) => s.ToArray();

		/// <summary>
		/// Encodes through SkiaSharp; the pixels are handed over as they are, in the colour type of the info.
		/// </summary>
		protected static unsafe SoftwareImagePNG EncodeSkia(SoftwareImage4 src, SKImageInfo info, Func<SKPixmap, SKData> encode)
		{
			fixed (byte* dataPtr = src.Data)
			using (var pixmap = new SKPixmap(info, (IntPtr)dataPtr))
			using (var encoded = encode(pixmap))
				return new SoftwareImagePNG(encoded.ToArray(), src.Width, src.Height, src.Empty);
		}
	}

	internal class PNGCodec : ImageCodecImpl
	{
		public PNGCodec(string extension) : base(extension) { }

		protected override bool UseBuiltin => false;

		/// <summary>
		/// Fast mode skips the PNG row filters and uses zlib level 4 instead of 9.
		/// </summary>
		protected override SoftwareImagePNG Encode(SoftwareImage4 src, SKImageInfo info, bool fast) =>
			EncodeSkia(src, info, pixmap => pixmap.Encode(new SKPngEncoderOptions(
				fast ? SKPngEncoderFilterFlags.NoFilters : SKPngEncoderFilterFlags.AllFilters, fast ? 4 : 9)));
	}

	internal class JPEGCodec : ImageCodecImpl
	{
		public JPEGCodec(string extension, string[] additionalExtensions) : base(extension, additionalExtensions) { }

		protected override bool UseBuiltin => false;

		/// <summary>
		/// Fast (lossy) mode lowers the quality from 95 to 75.
		/// </summary>
		protected override SoftwareImagePNG Encode(SoftwareImage4 src, SKImageInfo info, bool fast) =>
			EncodeSkia(src, info, pixmap => pixmap.Encode(new SKJpegEncoderOptions(fast ? 75 : 95, SKJpegEncoderDownsample.Downsample420, SKJpegEncoderAlphaOption.Ignore)));
	}

	/// <summary>
	/// The image formats the program reads and writes; a file's codec is picked by its extension.
	/// </summary>
	public class ImageFormats
	{
		public static ImageFormats Instance { get; } = new();

		public readonly IImageCodec PNG = new PNGCodec(".png");
		public readonly IImageCodec JPEG = new JPEGCodec(".jpg", new[] { ".jpeg" });
		public readonly IImageCodec WEBP = new WEBPCodec(".webp");
		// The platform's encoder IDs exist only on Windows; elsewhere these codecs can't write.
		public readonly IImageCodec BMP = new BMPCodec(".bmp", OperatingSystem.IsWindows() ? BitmapEncoder.BmpEncoderId : Guid.Empty);
		public readonly IImageCodec GIF = new GIFCodec(".gif", OperatingSystem.IsWindows() ? BitmapEncoder.GifEncoderId : Guid.Empty);
		public readonly IImageCodec TIFF = new TIFFCodec(".tiff", OperatingSystem.IsWindows() ? BitmapEncoder.TiffEncoderId : Guid.Empty);

		private readonly IImageCodec[] codecs;

		private ImageFormats()
		{
			codecs = new[] { PNG, JPEG, WEBP, BMP, GIF, TIFF };
		}

		/// <summary>
		/// The codec whose extension the path ends with, or null for a path that is no known image.
		/// </summary>
		public IImageCodec GetCodec(string path) => path == null ? null : codecs.FirstOrDefault(c => c.Matches(path));

		/// <summary>
		/// Decodes an image file's bytes into 4 bytes a pixel in BGRA order; null when they are no image.
		/// </summary>
		public SoftwareImage4 GetBGRAImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return null;

			using var codec = SKCodec.Create(new MemoryStream(data));
			if (codec == null)
				return null;

			var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888);
			using var bitmap = SKBitmap.Decode(codec, info);
			return bitmap == null ? null : new SoftwareImage4(bitmap.Bytes, bitmap.Width, bitmap.Height, false);
		}

		/// <summary>
		/// A name without a known image extension is written as PNG.
		/// </summary>
		private IImageCodec CodecFor(string name) => GetCodec(name) ?? PNG;

		/// <summary>
		/// With supportsTransparency off the image is written fully opaque.
		/// </summary>
		public Task WriteBGRAImageAsync(SoftwareImage4 img, string path, bool fast = false, bool supportsTransparency = true) =>
			CodecFor(path).WriteBGRAImageAsync(supportsTransparency ? img : Opaque(img), path, fast);

		public Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFile file, bool fast = false) =>
			CodecFor(file.Path).WriteBGRAImageAsync(img, file, fast);

		/// <summary>
		/// With ignoreInvisibleAlpha on, an image whose every pixel has alpha 0 (as a render target
		/// that never wrote alpha) is written opaque instead of invisible.
		/// </summary>
		public Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFolder folder, string name, bool fast = false, bool ignoreInvisibleAlpha = true) =>
			CodecFor(name).WriteBGRAImageAsync(ignoreInvisibleAlpha && IsInvisible(img) ? Opaque(img) : img, folder, name, fast);

		public Task WriteRGBAImageAsync(SoftwareImage4 img, string path, bool fast = false) =>
			CodecFor(path).WriteRGBAImageAsync(img, path, fast);

		public Task WriteRGBAImageAsync(SoftwareImage4 img, LTSFolder folder, string name, bool fast = false) =>
			CodecFor(name).WriteRGBAImageAsync(img, folder, name, fast);

		private static bool IsInvisible(SoftwareImage4 img)
		{
			if (img == null)
				return false;
			for (var i = 3; i < img.Data.Length; i += 4)
				if (img.Data[i] != 0)
					return false;
			return true;
		}

		private static SoftwareImage4 Opaque(SoftwareImage4 img)
		{
			if (img == null)
				return null;
			var data = (byte[])img.Data.Clone();
			for (var i = 3; i < data.Length; i += 4)
				data[i] = 255;
			return new SoftwareImage4(data, img.Width, img.Height, img.Empty);
		}
	}
}
