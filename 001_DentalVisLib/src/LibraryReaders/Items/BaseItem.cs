/*
 * Abstract library item that keeps all per-jaw file names in one serialized Files list, keyed by a
 * jaw string ("upper" or "lower") and a file type. The six XmlIgnore filename properties route
 * through GetName and SetName, so reading or writing them edits Files rather than separate XML
 * elements. Subclasses supply upper and lower jaw information through U and L. GlobalID joins
 * display name, family name and teeth shape with colons and lowercases the result, with null parts
 * becoming empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Dental.Utils.LibraryReaders;

namespace Dental.VisLib.LibraryReaders.Items
{
    /// <summary>
    ///   <para>
    ///     Base class for all library items that have optional alternative files for
    ///     both upper and lower jaw.
    ///   </para>
    /// </summary>
    public abstract class BaseItem : LibraryItem
    {
        #region Methods

        public abstract InformationJaw U();

        public abstract InformationJaw L();

        protected string GetName(string s, EFileTyp t)
        {
            // Returns the Name of the first entry matching both jaw and type, or null when Files
            // is null or nothing matches. The jaw comparison is ordinal and case-sensitive, so
            // "Upper" does not match "upper".
            return Files?.Find(f => f.Jaw == s && f.Type == t)?.Name;
        }

        protected void SetName(string s, EFileTyp t, string r)
        {
            // A null or empty name deletes every matching entry instead of storing an empty name,
            // so the getter afterwards returns null.
            if (string.IsNullOrEmpty(r))
            {
                Files?.RemoveAll(f => f.Jaw == s && f.Type == t);
                return;
            }

            // Only the first match is renamed. GetName also reads the first match, so getter and
            // setter stay in step even when duplicates exist.
            var file = Files?.FirstOrDefault(f => f.Jaw == s && f.Type == t);

            if (file != null)
            {
                file.Name = r;
            }
            else
            {
                // The list is created lazily, so an item deserialized without a Files element
                // gains a list on its first non-empty set.
                Files ??= new List<File>();
                Files.Add(new File { Jaw = s, Type = t, Name = r });
            }
        }

        #endregion

        #region Properties

        [XmlElement("FamilyName")]
        public string FamilyName { get; set; }

        [XmlElement("TeethShape")]
        public string TeethShape { get; set; }

        /// <summary>
        ///   <para>
        ///     The <see cref="File" />s defined for various levels of the library.
        ///   </para>
        /// </summary>
        [XmlArray("Files")]
        [XmlArrayItem("File")]
        public List<File> Files { get; set; }

        /// <summary>
        /// Each filename property below maps to one (jaw, type) pair in Files. XmlIgnore keeps the
        /// name from being written a second time outside Files.
        /// </summary>
        [XmlIgnore]
        public string LowerJawFilename
        {
            get => GetName("lower", EFileTyp.Teethmaster);
            set => SetName("lower", EFileTyp.Teethmaster, value);
        }

        [XmlIgnore]
        public string UpperJawFilename
        {
            get => GetName("upper", EFileTyp.Teethmaster);
            set => SetName("upper", EFileTyp.Teethmaster, value);
        }

        [XmlIgnore]
        public string LowerGingivaFilename
        {
            get => GetName("lower", EFileTyp.Gingiva);
            set => SetName("lower", EFileTyp.Gingiva, value);
        }

        [XmlIgnore]
        public string UpperGingivaFilename
        {
            get => GetName("upper", EFileTyp.Gingiva);
            set => SetName("upper", EFileTyp.Gingiva, value);
        }

        [XmlIgnore]
        public string LowerOcclusalFilename
        {
            get => GetName("lower", EFileTyp.Occlusal);
            set => SetName("lower", EFileTyp.Occlusal, value);
        }

        [XmlIgnore]
        public string UpperOcclusalFilename
        {
            get => GetName("upper", EFileTyp.Occlusal);
            set => SetName("upper", EFileTyp.Occlusal, value);
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string GlobalID => $"{DisplayName ?? string.Empty}:{FamilyName ?? string.Empty}:{TeethShape ?? string.Empty}".ToLowerInvariant();

        #endregion
    }
}
