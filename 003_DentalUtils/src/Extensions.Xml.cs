using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// The one element of the sequence, or default when it holds none or more than one.
        /// </summary>
        public static T? ReturnIfSingle<T>(this IEnumerable<T> source)
        {
            using var e = source.GetEnumerator();
            if (!e.MoveNext()) return default;
            var first = e.Current;
            return e.MoveNext() ? default : first;
        }

        /// <summary>
        /// The object written as XML text, as AsXMLBytesArray writes it and decoded in the same
        /// encoding; the XML declaration names that encoding.
        /// </summary>
        public static string AsXMLString<T>(this T data, UnicodeEncoding encoding = UnicodeEncoding.Utf8, bool withBom = false)
        {
            System.Text.Encoding enc = encoding switch
            {
                UnicodeEncoding.Utf16LE => new System.Text.UnicodeEncoding(false, false),
                UnicodeEncoding.Utf16BE => new System.Text.UnicodeEncoding(true, false),
                _ => new System.Text.UTF8Encoding(false),
            };
            var bytes = data.AsXMLBytesArray(encoding, withBom);
            var preamble = withBom ? enc.GetPreamble().Length : 0;
            return enc.GetString(bytes, preamble, bytes.Length - preamble);
        }

        /// <summary>A copy of length elements starting at index.</summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>An XML serializer for the type.</summary>
        public static XmlSerializer GetXmlSerializer(this Type type) => new XmlSerializer(type);
    }
}
