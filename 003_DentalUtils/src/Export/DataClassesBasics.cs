/*
 * Data classes for XML serialization of per-tooth export data, with numeric values carried as
 * string attributes. Position<T> holds x, y and z values and converts them to and from
 * invariant-culture text. AttributeDictionary<T> reuses those same conversions to write a set of
 * named values as attributes of one element. Tooth combines these types under the ToothIndex root
 * element.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Portal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace Dental.Utils.Export
{
    public class AttributeDictionary<T> : IXmlSerializable
    {

        private Dictionary<string, T> _attributeDictionary;

        public AttributeDictionary() { }

        public AttributeDictionary(Dictionary<string, T> attributeDictionary)
        {
            _attributeDictionary = attributeDictionary;
        }

        public System.Xml.Schema.XmlSchema? GetSchema() => null;

        /// <summary>
        /// ReadOuterXml consumes the whole element, so the reader ends up past it. Each attribute
        /// is keyed by its local name, which drops any namespace prefix, and its text is parsed
        /// through Position&lt;T&gt;.Convert.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var element = System.Xml.Linq.XElement.Parse(reader.ReadOuterXml());
            _attributeDictionary = element.Attributes().ToDictionary(a => a.Name.LocalName, a => Position<T>.Convert(a.Value));
        }

        /// <summary>
        /// Writes only attributes; the enclosing element is written by the serializer.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var attribute in _attributeDictionary)
            {
                writer.WriteAttributeString(attribute.Key, Position<T>.Convert(attribute.Value));
            }
        }
    }

    /// <summary>
    /// Wraps a string so that it serializes as an element with a single value attribute. The
    /// implicit conversion lets plain strings be assigned directly.
    /// </summary>
    public class StringValue
    {
        [XmlAttribute("value")]
        public string Value { get; set; } = null!;

        public static implicit operator StringValue(string value)
        {
            return new StringValue()
            {
                Value = value,
            };

        }
    }

    public class Position<T>
    {
        /// <summary>
        /// The string properties are the serialized form and the XmlIgnore properties hold the
        /// typed values. Each string property converts on every get and set.
        /// </summary>
        [XmlAttribute("x")]
        public string? XValue
        {
            get => Convert(X);
            set => X = Convert(value);
        }

        [XmlIgnore]
        public T? X { get; set; }

        [XmlAttribute("y")]
        public string? YValue
        {
            get => Convert(Y);
            set => Y = Convert(value);
        }

        [XmlIgnore]
        public T? Y { get; set; }

        [XmlAttribute("z")]
        public string? ZValue
        {
            get => Convert(Z);
            set => Z = Convert(value);
        }

        [XmlIgnore]
        public T? Z { get; set; }

        /// <summary>
        /// Only T equal to float uses the fixed eight-decimal form below. Any other T, including
        /// float?, takes the last line. A non-null float? boxes to float, so 1.5 becomes "1.5"
        /// rather than "1.50000000".
        /// </summary>
        public static string? Convert(T? value)
        {
            // A null value yields a null string, which XmlSerializer leaves out as an attribute.
            if (value == null)
            {
                return null;
            }

            if (typeof(T) == typeof(float))
            {
                if (!(value as float?).HasValue)
                {
                    return null;
                }

                // Eight fixed decimals, written with the invariant culture. 1.5f gives
                // "1.50000000" under any culture.
                return (value as float?)!.Value
                    .ToString("0.00000000", CultureInfo.InvariantCulture)
                    .Replace(",", ".");
            }

            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// Always parses as float with the invariant culture, whatever T is. Null, empty or
        /// unparsable text returns default(T); "abc" gives 0 for float and null for float?.
        /// </summary>
        public static T? Convert(string? value)
        {
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                return default;
            }

            return (T)(object)result;
        }
    }

    public class ToothInformation
    {
        public StringValue? System { get; set; }

        public StringValue? Name { get; set; }

        public StringValue? ID { get; set; }
    }

    /// <summary>
    /// The root element is named ToothIndex, and ID is written as the unn attribute.
    /// </summary>
    [XmlRoot("ToothIndex")]
    public class Tooth
    {
        [XmlAttribute("unn")]
        public int ID { get; set; }

        [XmlElement("Kit")]
        public ToothInformation Information { get; set; } = null!;

        public Position<float> Position { get; set; } = null!;

        public Position<float> Direction { get; set; } = null!;

        /// <summary>
        /// XmlElement on an array writes each entry as its own Rotation element, with no wrapping
        /// element. Using float? lets missing components stay null and be omitted.
        /// </summary>
        [XmlElement("Rotation")]
        public Position<float?>[] Rotation { get; set; } = null!;

        public AttributeDictionary<float> TransformationMatrix { get; set; } = null!;

        [XmlElement("Xaxis")]
        public Position<float> XAxis { get; set; } = null!;

        [XmlElement("Yaxis")]
        public Position<float> YAxis { get; set; } = null!;

        [XmlElement("Zaxis")]
        public Position<float> ZAxis { get; set; } = null!;


    }
}
