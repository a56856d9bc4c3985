// Stand-in for UVtools.Core.FileFormats.FileFormat (package not served): the base of the printer
// files. It keeps the settings, thumbnails and layer images it is given, and SaveAs writes them all,
// not in a printer's own format but as a plain zip:
//   settings.json       the file's public properties as JSON (its settings groups and LayerImageFormat)
//   thumbnails/<i>.png  the thumbnails in the order given to SetThumbnails, i = 0, 1, ...
//   layers/<i>.png      one PNG per layer, i = 0 .. layer count - 1, encoded as LayerImageFormat says
// Images are decoded through the Emgu.CV stand-in and encoded with SkiaSharp.
namespace UVtools.Core.FileFormats;

using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using Emgu.CV;
using Emgu.CV.CvEnum;
using SkiaSharp;
using UVtools.Core.Extensions;
using UVtools.Core.Operations;

public abstract class FileFormat
{

    public enum ImageFormat
    {
        /// <summary>8-bit grayscale PNG (the default).</summary>
        Png8,
        /// <summary>24-bit RGB PNG.</summary>
        Png24
    }

    /// <summary>How layers are stored; it applies to layers decoded after it is set.</summary>
    public ImageFormat LayerImageFormat { get; set; }

    private byte[][] _layers = Array.Empty<byte[]>();

    private Mat[] _thumbnails = Array.Empty<Mat>();

    /// <summary>The resolution a blank layer gets from Init.</summary>
    protected abstract (uint Width, uint Height) Resolution { get; }

    /// <summary>
    /// Sizes the file for <paramref name="layerCount"/> layers. With <paramref name="initializeLayers"/>
    /// each layer starts as a black image of the file's resolution; without it a layer stays empty
    /// until decoded, and SaveAs fails while one is empty.
    /// </summary>
    public void Init(uint layerCount, bool initializeLayers = true)
    {
        _layers = new byte[layerCount][];
        if (!initializeLayers) return;
        var (width, height) = Resolution;
        using var blank = new SKBitmap((int)width, (int)height, SKColorType.Gray8, SKAlphaType.Opaque);
        blank.Erase(SKColors.Black);
        var png = Encode(blank);
        for (var i = 0; i < _layers.Length; i++) _layers[i] = png;
    }

    /// <summary>
    /// Decodes every archive entry whose full name matches <paramref name="regex"/> into the layer whose
    /// index is the number in the regex's first group, counted from <paramref name="indexStartNumber"/>.
    /// An index outside the layers sized by Init, or an entry that is no image, throws.
    /// </summary>
    public void DecodeLayersFromZipRegex(ZipArchive archive, string regex, IndexStartNumber indexStartNumber)
    {
        foreach (var entry in archive.Entries)
        {
            var match = Regex.Match(entry.FullName, regex);
            if (!match.Success) continue;
            var index = int.Parse(match.Groups[1].Value) - (int)indexStartNumber;
            using var stream = entry.Open();
            var image = new Mat();
            CvInvoke.Imdecode(stream.ToArray(), ImreadModes.AnyColor, image);
            _layers[index] = Encode(image.Bitmap);
        }
    }

    public void SetThumbnails(Mat[] thumbnails)
    {
        _thumbnails = thumbnails;
    }

    /// <summary>Writes the file to <paramref name="path"/> as the zip described at the top of this file.</summary>
    public void SaveAs(string path)
    {
        using var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create);
        using (var writer = new StreamWriter(zip.CreateEntry("settings.json").Open()))
        {
            writer.Write(JsonSerializer.Serialize((object)this, new JsonSerializerOptions { WriteIndented = true }));
        }
        for (var i = 0; i < _thumbnails.Length; i++)
        {
            using var png = _thumbnails[i].Bitmap.Encode(SKEncodedImageFormat.Png, 100);
            using var stream = zip.CreateEntry($"thumbnails/{i}.png").Open();
            png.SaveTo(stream);
        }
        for (var i = 0; i < _layers.Length; i++)
        {
            var png = _layers[i] ?? throw new InvalidOperationException($"Layer {i} has no image.");
            using var stream = zip.CreateEntry($"layers/{i}.png").Open();
            stream.Write(png);
        }
    }

    /// <summary>PNG of <paramref name="image"/> in LayerImageFormat: 8-bit gray or 24-bit RGB.</summary>
    private byte[] Encode(SKBitmap image)
    {
        var colorType = LayerImageFormat == ImageFormat.Png24 ? SKColorType.Rgb888x : SKColorType.Gray8;
        using var converted = image.Copy(colorType);
        using var png = converted.Encode(SKEncodedImageFormat.Png, 100);
        return png.ToArray();
    }

}
