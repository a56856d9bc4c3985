/*
 * Hashing helpers for export data: raw byte content is hashed with SHA-1 and SHA-256, and any
 * object can be hashed through its XML form.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using Windows.Storage.Streams;
using System.Data.Common;
using Windows.Media.Import;
using System.Security.Principal;
using Microsoft.UI.Xaml;
using System.Runtime.Intrinsics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Net.NetworkInformation;
using System.Numerics;
using System.Security.Cryptography;
using Windows.ApplicationModel.Appointments.AppointmentsProvider;
using Windows.Security.Cryptography;

namespace Dental.Utils.Export
{
    public class ExportFileDataBase
    {
        /// <summary>
        /// Returns the digest as uppercase hex with BitConverter's dashes removed, which is 40
        /// characters for SHA-1. Null or empty content gives an empty string instead of the hash of
        /// nothing.
        /// </summary>
        public static string HashFileSha1(byte[] content)
        {
            if (content == null || content.Length == 0)
                return string.Empty;
            return BitConverter.ToString(SHA1.Create().ComputeHash(content)).Replace("-", "");
        }

        /// <summary>
        /// Uses the same empty-input rule as the SHA-1 variant, so empty content yields an empty
        /// string here too.
        /// </summary>
        public static string HashFileSha256(byte[] content)
        {
            if (content == null || content.Length == 0)
                return string.Empty;

            return HashFunction.Hash(content);
        }

        /// <summary>
        /// Serializes once and feeds the same bytes to both hashes, so the two values always
        /// describe the same XML text.
        /// </summary>
        public static (string sha1, string sha256) HashXMLOfObjectSha1Sha256<T>(T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8)
        {
            var xmlBytes = data
                .AsXMLBytesArray(new XmlWriterSettings(), encoding, true);
            return new(HashFileSha1(xmlBytes), HashFileSha256(xmlBytes));
        }
    }
}
