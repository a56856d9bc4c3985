/*
 * Converts external resource items between raw bytes and flat string dictionaries, choosing the
 * format from the item name's last dot-separated segment: JSON, a PNG kept as one base64 entry, or
 * a XAML dictionary of Path geometries. The name helpers build those item names and the keys
 * inside them. A check on leading bytes lets ConvertToPng re-encode other images as PNG. Failures
 * are logged and returned as false or null rather than thrown.
 */
using Dental.Utils.Core;
using Dental.Utils.Graphics;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dental.Utils.WorkTypes.ExternalResources.Extensions
{
    internal static class ExternalDataExtension
    {
        /// <summary>
        /// No signature is a prefix of another, so at most one can match and the enumeration order
        /// does not change the result.
        /// </summary>
        private static Dictionary<byte[], string> _imageIdentifiers = new Dictionary<byte[], string>()
        {
            { new byte[] { 0x42, 0x4D }, "bmp" },
            { new byte[] { 0x47, 0x49, 0x46 }, "gif" },
            { new byte[] { 0x89, 0x50, 0x4E, 0x47 }, "png" },
            { new byte[] { 0x49, 0x49, 0x2A }, "tiff" },
            { new byte[] { 0x4D, 0x4D, 0x2A }, "tiff" },
            { new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, "jpeg" },
            { new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 }, "jpeg" }
        };

        private static XNamespace _xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static XNamespace _xmlnsX = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Works synchronously and wraps the bytes in an already completed task, which ConvertToPng
        /// unwraps with AsyncContext.Run.
        /// </summary>
        private static Task<byte[]> ConvertToPngHandler(byte[] input)
        {
            return Task.FromResult(ImageFormats.Instance.PNG.EncodeBGRAImage(ImageFormats.Instance.GetBGRAImage(input), false).Data);
        }

        public static string GetDataName(string category, string shortName)
        {
            // For example, "Tooth" and "Crown" give "Tooth.Crown.json", which routes Decode and
            // Encode to the JSON branch.
            return string.Join('.', category, shortName, "json");
        }

        public static string GetImageName(string category, string shortName)
        {
            return string.Join('.', category, shortName, "png");
        }

        public static string GetImagePathName()
        {
            // Every image path shares this one item, so its entries are told apart only by keys
            // from GetResourceKey.
            return "Paths.xaml";
        }

        public static string GetResourceKey(string shortName, string item)
        {
            // For example, "Crown" and "Outline" give "Crown_Outline".
            return string.Join('_', shortName, item);
        }

        public static bool IsImage(byte[] content, out string format)
        {
            format = null;

            // A null array gives an empty span, so null content matches no signature and returns
            // false.
            var spanContent = new ReadOnlySpan<byte>(content);

            foreach (var keyValue in _imageIdentifiers)
            {
                if (spanContent.Length >= keyValue.Key.Length && keyValue.Key.AsSpan().SequenceEqual(spanContent.Slice(0, keyValue.Key.Length)))
                {
                    format = keyValue.Value;
                    return true;
                }
            }

            return false;
        }

        public static bool ConvertToPng(this byte[] input, out byte[] output)
        {
            // Output starts as the input, so each false result and the PNG shortcut hand back the
            // original bytes.
            output = input;

            if (!IsImage(input, out string format))
            {
                return false;
            }
            else if (format == "png")
            {
                return true;
            }

            try
            {
                output = AsyncContext.Run(() => ConvertToPngHandler(input));

                return true;
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            return false;
        }

        public static Dictionary<string, string> Decode(string item, byte[] content)
        {
            try
            {
                // Only the text after the last dot counts, compared case-insensitively: "A.B.PNG"
                // takes the png branch, while an unknown or missing extension gives null without
                // logging.
                return item.Split(".").Last().ToLowerInvariant() switch
                {
                    "json" => JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(content)),
                    "png" => new Dictionary<string, string>() { { string.Empty, Convert.ToBase64String(content) } },
                    "xaml" => DecodeXAML(),
                    _ => null,
                };
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            return null;

            // Maps each Path element's x:Key to its Data attribute; a repeated key or a missing
            // attribute throws and ends in the logged null result.
            Dictionary<string, string> DecodeXAML()
            {
                var result = new Dictionary<string, string>();

                using (var stream = new MemoryStream(content))
                {
                    foreach (var el in XDocument.Load(stream).Descendants(_xmlns + "Path"))
                    {
                        result.Add(el.Attribute(_xmlnsX + "Key").Value, el.Attribute("Data").Value);
                    }
                }

                return result;
            }
        }

        public static byte[] Encode(string item, Dictionary<string, string> resources)
        {
            try
            {
                // The png branch needs an entry under the empty key; without it the lookup throws
                // and null is returned.
                return item.Split(".").Last().ToLowerInvariant() switch
                {
                    "json" => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resources)),
                    "png" => Convert.FromBase64String(resources[string.Empty]),
                    "xaml" => EncodeXAML(),
                    _ => null,
                };
            }
            catch (Exception e)
            {
                RunningLog.Instance.LogException(e);
            }

            return null;

            byte[] EncodeXAML()
            {
                var doc = new XDocument();
                var root = new XElement(_xmlns + "ResourceDictionary", new XAttribute(XNamespace.Xmlns + "x", _xmlnsX));

                foreach (var resource in resources)
                {
                    // Stretch, Fill and Margin are fixed on every Path; Decode reads back only Key
                    // and Data, so they do not survive a round trip.
                    root.Add(new XElement(_xmlns + "Path",
                        new XAttribute(_xmlnsX + "Key", resource.Key),
                        new XAttribute("Data", resource.Value),
                        new XAttribute("Stretch", "Fill"),
                        new XAttribute("Fill", "#FFFFFFFF"),
                        new XAttribute("Margin", "0,0,0,0")));
                }

                doc.Add(root);
                return Encoding.UTF8.GetBytes(doc.ToString());
            }
        }
    }
}
