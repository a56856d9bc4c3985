using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.LibraryReaders;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>This class covers the main content of a Gingiva Template item within its library.</para>
    /// </summary>
    [XmlRoot("GingivaTemplate")]
    public class GingivaTemplate : LibraryItem
    {
        #region Constants

        /// <summary>
        /// Percentage to crop the image.
        /// </summary>
        private const float CropFactor = 0.45f;

        /// <summary>
        /// Maximum width allowed for the preview image.
        /// </summary>
        private const int PreviewMaxWidth = 512;

        /// <summary>
        /// Maximum height allowed for the preview image.
        /// </summary>
        private const int PreviewMaxHeight = 512;

        /// <summary>
        /// Cache file name.
        /// </summary>
        private const string CachedPreviewFileName = "preview.cache";

        /// <summary>
        /// Fixed file names for a template's heightmaps and previews.
        /// </summary>
        public const string LowerHeightmapFileName = "heightmap-lower.png";

        public const string UpperHeightmapFileName = "heightmap-upper.png";

        public const string FrontalPreviewFileName = "preview-frontal.png";

        public const string LateralPreviewFileName = "preview-lateral.png";

        #endregion

        #region Values

        /// <summary>
        /// Hash key for preview cache used to detect changes in the preview settings.
        /// </summary>
        private string CacheSignature => System.HashCode.Combine(this.DefaultPreview.GetHashCode().ToString(), CropFactor.GetHashCode(), PreviewMaxWidth.GetHashCode(), PreviewMaxHeight.GetHashCode()).ToString();

        /// <summary>
        /// Preview file name to use as default when the image is cached.
        /// </summary>
        [XmlIgnore]
        private string DefaultPreview => FrontalPreview;

        #endregion

        #region Properties

        [XmlElement("UpperMagnitude")]
        public float UpperMagnitude { get; set; }

        [XmlElement("LowerMagnitude")]
        public float LowerMagnitude { get; set; }

        [XmlElement("UpperHeightmap")]
        public string UpperHeightmap { get; set; }

        [XmlElement("LowerHeightmap")]
        public string LowerHeightmap { get; set; }

        [XmlElement("FrontalPreview")]
        public string FrontalPreview { get; set; }

        [XmlElement("LateralPreview")]
        public string LateralPreview { get; set; }

        [XmlElement("SolbeNorizeU")]
        public string SolbeNorizeU { get; set; }

        [XmlElement("SolbeNorizeL")]
        public string SolbeNorizeL { get; set; }

        [XmlElement("SolbeNorhape")]
        public string SolbeNorhape { get; set; }

        /// <inheritdoc />
        public override string GlobalID => DisplayName;

        /// <summary>
        /// The preview image base64 encoded.
        /// </summary>
        [XmlIgnore]
        public string Base64Preview { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Load and cache a gingiva template preview image file.
        /// </summary>
        public async Task LoadAndCachePreviewAsync()
        {
            // One cache file per library folder; templates sharing a folder overwrite each other's
            // cache.
            var cachedPreview = System.IO.Path.Combine(this.LibraryFolder.Path, CachedPreviewFileName);

            // A cached preview whose signature matches is used as-is and the image is not read
            // again.
            if (await TryLoadCachedPreview(cachedPreview))
            {
                return;
            }

            // May be null when the image is missing or unreadable; the save step then writes
            // nothing.
            this.Base64Preview = await ImageToBase64(this.DefaultPreview);
            await this.SavedCachedPreview(cachedPreview);
        }

        /// <summary>
        /// Try to read the cached preview image from a file into <see cref="Base64Preview"/>.
        /// </summary>
        /// <param name="cacheFile">The name of the file that contains the preview image cache.</param>
        /// <returns>
        /// <c>True</c> in case the cached preview was successfully read.  <c>False</c> otherwise.
        /// </returns>
        private async Task<bool> TryLoadCachedPreview(string cacheFile)
        {
            if (string.IsNullOrWhiteSpace(cacheFile))
            {
                throw new System.ArgumentException("The cache file name cannot be null or empty.");
            }

            try
            {
                if (!System.IO.File.Exists(cacheFile))
                {
                    return false;
                }

                var preview = await System.IO.File.ReadAllTextAsync(cacheFile);

                // The cache format is the signature followed directly by base64 with no separator,
                // so the prefix is stripped by its length.
                if (string.IsNullOrWhiteSpace(preview) || !preview.StartsWith(this.CacheSignature))
                {
                    return false;
                }

                this.Base64Preview = preview[this.CacheSignature.Length..];
                return true;
            }
            catch (System.Exception e)
            {
                // Any read error is logged and treated as a cache miss so a fresh preview is
                // built.
                RunningLog.Instance.LogException(e);
                RunningLog.Instance.WriteLine("The gingiva template preview image could not be loaded from the cache.");
                return false;
            }
        }

        /// <summary>
        /// Serialize <see cref="Base64Preview"/> into a cache file.
        /// </summary>
        /// <param name="cacheFile">The cache file to store the preview image.</param>
        private async Task SavedCachedPreview(string cacheFile)
        {
            if (string.IsNullOrWhiteSpace(cacheFile))
            {
                throw new System.ArgumentException("The cache file name cannot be null or empty.");
            }

            // An empty preview is not cached, so a later call tries the image again.
            if (string.IsNullOrWhiteSpace(this.Base64Preview))
            {
                return;
            }

            try
            {
                // Overwrites the whole file; write errors are logged and the preview stays in
                // memory.
                await System.IO.File.WriteAllTextAsync(cacheFile, this.CacheSignature + this.Base64Preview);
            }
            catch (System.Exception e)
            {
                RunningLog.Instance.LogException(e);
                RunningLog.Instance.WriteLine("The gingiva template preview image could not be saved to the cache.");
            }
        }

        private async Task<string> ImageToBase64(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new System.ArgumentException("The filename cannot be null or empty.");
            }
 
            // Load errors are logged and return null instead of propagating.
            SoftwareImagePNG image;
            try
            {
                image = await this.LoadImageAsync(filename);
            }
            catch (System.Exception e)
            {
                RunningLog.Instance.LogException(e);
                RunningLog.Instance.WriteLine("The gingiva template preview image could not be loaded.");
                return null;
            }

            if (image == null)
            {
                return null;
            }

            // Width and height are passed as 512 literals, matching PreviewMaxWidth and
            // PreviewMaxHeight, which are what the cache signature uses.
            return CropAndResizeImage(image, CropFactor, 512, 512).EncodeAsBase64();
        }

        /// <summary>
        /// Crop and resize an image to a specific crop factor and size.
        /// </summary>
        /// <param name="image">The image to be cropped and resized.</param>
        /// <param name="cropFactor">The crop factor to apply to the original image.</param>
        /// <param name="width">The width to resize the image.</param>
        /// <param name="height">The height to resize the image.</param>
        /// <returns>The image cropped and resized</returns>
        /// <exception cref="System.ArgumentException">Throws if validation fails</exception>
        private static SoftwareImagePNG CropAndResizeImage(SoftwareImagePNG image, float cropFactor, int width, int height)
        {
            // Accepts factors in (0, 1]; 0.45 passes.
            if (cropFactor is <= 0.0f or > 1.0f)
            {
                throw new System.ArgumentException("The crop factor must be between 0.0 and 1.0.");
            }

            if (width <= 0 || height <= 0)
            {
                throw new System.ArgumentException("The width and height must be greater than zero.");
            }

            // Crops first and then resizes the cropped image to the exact width and height given.
            var si4 = SoftwareImage4.ReadImage(image);
            var cropped = si4.Crop(cropFactor);
            var result = cropped.Resize(width, height, false);
            return SoftwareImagePNG.FromImage(result);
        }

        /// <summary>
        /// Load a image from the library file.
        /// </summary>
        /// <param name="filename">The image filename.</param>
        /// <returns>The image.</returns>
        private async Task<SoftwareImagePNG> LoadImageAsync(string filename)
        {
            // A null name or a file missing from the folder returns null rather than throwing.
            if (filename == null)
            {
                return null;
            }

            var file = await this.LibraryFolder.GetFileAsync(filename);
            if (file == null)
            {
                return null;
            }

            return await SoftwareImagePNG.ReadImageAsync(file);
        }

        #endregion
    }
}
