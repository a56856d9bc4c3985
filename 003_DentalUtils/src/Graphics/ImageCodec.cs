/*
 * Encodes a SoftwareImage4 into a fresh TStream through the abstract Encode and WriteBytes
 * members, then reads the stream back with ReadBytes and writes those bytes to a file path. Each
 * public Write overload only decides the target path: folder path plus name, a file's path, or a
 * raw path, each passed through Decorate. Before writing, the cached bitmaps BitmapHelper holds
 * for that path are dropped. After writing, Base64Image.UpdateAllAsync is called with the same
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Dental.Utils.Core.IO;

namespace Dental.Utils.Graphics
{
	/// <summary>
	/// TStream needs a parameterless constructor and IDisposable because CoreWriteBGRAImageAsync
	/// and CoreWriteRGBAImageAsync create one stream per write and dispose it when the write ends.
	/// </summary>
	public abstract class ImageCodec<TStream> : IImageCodec where TStream : IDisposable, new()
	{
		public readonly string Extension;
		public readonly string[] AdditionalExtensions;

		protected abstract bool UseBuiltin { get; }

		protected ImageCodec(string extension, string[] additionalExtensions)
		{
			Extension = extension;
			// A null list becomes an empty array, so Matches can call Any without a null check.
			AdditionalExtensions = additionalExtensions ?? Array.Empty<string>();
		}

		/// <summary>
		/// A path matches when it ends with Extension or any additional extension, compared
		/// case-insensitively; with Extension ".png", "scan.PNG" matches.
		/// </summary>
		public bool Matches(string path)
		{
			return
				// Check base extension:
				path.EndsWith(Extension, StringComparison.OrdinalIgnoreCase)

				// Check for mappings:
				|| AdditionalExtensions.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
				;
		}
		/// <summary>
		/// With Extension ".png", "scan" becomes "scan.png" and "scan.PNG" is kept as is, but
		/// "scan.jpg" becomes "scan.jpg.png", since only this codec's extensions are checked.
		/// </summary>
		private string Decorate(string undecoratedName)
		{
			if (!Matches(undecoratedName))
				return undecoratedName + Extension;
			else
				return undecoratedName; // Accept it, most likely it's already decorated
		}

		public Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFolder folder, string nameWithoutExtension, bool fast = false) => CoreWriteBGRAImageAsync(img, async output => await InternalWriteImageAsync(
				output,
				folder: folder,
				name: Decorate(nameWithoutExtension)
			), fast);

		public Task WriteBGRAImageAsync(SoftwareImage4 img, LTSFile file, bool fast = false) => CoreWriteBGRAImageAsync(img, async output => await InternalWriteImageAsync(
				stream: output,
				 // Will also use the name of the file:
				name: Decorate(file.Path)
				), fast);

		public Task WriteBGRAImageAsync(SoftwareImage4 img, string path, bool fast = false) => CoreWriteBGRAImageAsync(img, async output => await InternalWriteImageAsync(
				stream: output,
				 // Will also use the name of the file:
				name: Decorate(path)
		), fast);


		public Task WriteRGBAImageAsync(SoftwareImage4 img, LTSFolder folder, string nameWithoutExtension, bool fast = false) => CoreWriteRGBAImageAsync(img, async output => await InternalWriteImageAsync(
				output,
				folder: folder,
				name: Decorate(nameWithoutExtension)
			), fast);

		public Task WriteRGBAImageAsync(SoftwareImage4 img, LTSFile file, bool fast = false) => CoreWriteRGBAImageAsync(img, async output => await InternalWriteImageAsync(
				stream: output,
				 // Will also use the name of the file:
				name: Decorate(file.Path)
				), fast);

		public Task WriteRGBAImageAsync(SoftwareImage4 img, string path, bool fast = false) => CoreWriteRGBAImageAsync(img, async output => await InternalWriteImageAsync(
				stream: output,
				 // Will also use the name of the file:
				name: Decorate(path)
		), fast);

		/// <summary>
		/// A null bitmap returns at once, so no stream is created and no file is touched. The
		/// stream must be fully encoded before writeAsync reads it. The using keeps it open until
		/// that write completes.
		/// </summary>
		protected async Task CoreWriteBGRAImageAsync(SoftwareImage4 bitmap, Func<TStream, Task> writeAsync, bool fast)
		{
			if (bitmap == null)
				return;

			using var output = new TStream();
			await EncodeBGRAAsync(bitmap, output, fast);
			await writeAsync(output);
		}

		protected async Task CoreWriteRGBAImageAsync(SoftwareImage4 bitmap, Func<TStream, Task> writeAsync, bool fast)
		{
			if (bitmap == null)
				return;

			using var output = new TStream();
			await EncodeRGBAAsync(bitmap, output, fast);
			await writeAsync(output);
		}

		/// <summary>
		/// The BGRA and RGBA variants differ only in the colour type of the SKImageInfo handed to
		/// Encode; width and height come from the source image.
		/// </summary>
		public SoftwareImagePNG EncodeBGRAImage(SoftwareImage4 src, bool fast) => Encode(src,
			new(src.Width, src.Height, SkiaSharp.SKColorType.Bgra8888), fast);

		public SoftwareImagePNG EncodeRGBAImage(SoftwareImage4 src, bool fast) => Encode(src,
			new(src.Width, src.Height, SkiaSharp.SKColorType.Rgba8888), fast);

		/// <summary>
		/// The default encodes synchronously and returns a completed task; an override can do the
		/// encoding asynchronously instead.
		/// </summary>
		protected virtual Task EncodeBGRAAsync(SoftwareImage4 image, TStream output, bool fast)
		{
			WriteBytes(output, EncodeBGRAImage(image, fast));
			return Task.CompletedTask;
		}

		protected virtual Task EncodeRGBAAsync(SoftwareImage4 image, TStream output, bool fast)
		{
			WriteBytes(output, EncodeRGBAImage(image, fast));
			return Task.CompletedTask;
		}

		protected abstract SoftwareImagePNG Encode(SoftwareImage4 src, SkiaSharp.SKImageInfo info, bool fast);
		protected abstract void WriteBytes(TStream output, SoftwareImagePNG result);
		protected abstract byte[] ReadBytes(TStream s);

		/// <summary>
		/// A null stream, a null folder or an empty name skips the write silently rather than
		/// throwing.
		/// </summary>
		private Task InternalWriteImageAsync(TStream stream, LTSFolder folder, string name)
		{
			if (stream != null && folder != null && !string.IsNullOrEmpty(name))
			{
				return WriteImagePathAsync(stream, Path.Combine(folder.Path, name));
			}
			else
				return Task.CompletedTask;
		}

		private Task InternalWriteImageAsync(TStream stream, string name)
		{
			if (stream != null && !string.IsNullOrEmpty(name))
			{
				return WriteImagePathAsync(stream, name);
			}
			else
				return Task.CompletedTask;
		}

		/// <summary>
		/// Invalidate runs before the write so stale cached bitmaps for this path are gone once the
		/// new bytes land. UpdateAllAsync runs after the write so it sees the new file.
		/// </summary>
		private async Task WriteImagePathAsync(TStream stream, string path)
		{
			BitmapHelper.Invalidate(path);
			await DataStorage.WriteFileAsync(path, ReadBytes(stream));
			await Controls.Base64Image.UpdateAllAsync(path);
		}
	}


	internal class BMPCodec : ImageCodecImpl
	{
		public BMPCodec(string extension, Guid codecID) : base(extension, null, codecID)
		{
		}

		protected override bool UseBuiltin => true;



		protected override SoftwareImagePNG Encode(SoftwareImage4 src, SkiaSharp.SKImageInfo info, bool fast)
		{
			return null;
		}
	}


	internal class GIFCodec : ImageCodecImpl
	{
		public GIFCodec(string extension, Guid codecID) : base(extension, null, codecID)
		{
		}

		protected override bool UseBuiltin => true;

		protected override SoftwareImagePNG Encode(SoftwareImage4 src, SkiaSharp.SKImageInfo info, bool fast)
		{
			return null;
		}
	}
}
