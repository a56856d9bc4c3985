/// <summary>
/// Represents a container class for all available fields (aka parameters) which are available on our backend.
/// </summary>

namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using CommunityToolkit.WinUI;
    using Newtonsoft.Json;
    using System.Linq;

    public class Fields : Editable
    {
        /// <summary>
        /// A list of our <see cref="NumericField"/>s which are considered as "available" on our backend.
        /// </summary>
        [XmlArray("NumericFields")]
        [XmlArrayItem("NumericField", typeof(NumericField))]
        public List<NumericField> NumericFields { get; set; } 

        /// <summary>
        /// A list of our <see cref="TextField"/>s which are considered as "available" on our backend.
        /// </summary>
        [XmlArray("TextFields")]
        [XmlArrayItem("TextField", typeof(TextField))]
        public List<TextField> TextualFields { get; set; }

        /// <summary>
        /// A list of our <see cref="BooleanField"/>s which are considered as "available" on our backend.
        /// </summary>
        [XmlArray("BooleanFields")]
        [XmlArrayItem("BooleanField", typeof(BooleanField))]
        public List<BooleanField> BooleanFields { get; set; }

        /// <summary>
        /// A list of our <see cref="ComplexField"/>s which are considered as "available" on our backend.
        /// </summary>
        [XmlArray("ComplexFields")]
        [XmlArrayItem("ComplexField", typeof(ComplexField))]
        public List<ComplexField> ComplexFields { get; set; }

        /// <summary>
        /// Retrieves all our define <see cref="NumericField"/>s which are defined within our database as a <see cref="Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, NumericField> GetNumericFieldsAsLookup()
        {
            var lookup = new Dictionary<Guid, NumericField>();

            // Throws if NumericFields is null, for example when the XML had no NumericFields
            // element.
            foreach (var item in NumericFields)
            {
                // Throws ArgumentException if two fields share an Id.
                lookup.Add(item.Id, item);
            }


            return lookup;
        }

        /// <summary>
        /// Retrieves all our define <see cref="TextField"/>s which are defined within our database as a <see cref="Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, TextField> GetTextFieldsAsLookup()
        {
            var lookup = new Dictionary<Guid, TextField>();

            foreach (var item in TextualFields)
            {
                lookup.Add(item.Id, item);
            }


            return lookup;
        }

        /// <summary>
        /// Retrieves all our define <see cref="ComplexField"/>s which are defined within our database as a <see cref="Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, ComplexField> GetComplexFieldsAsLookup()
        {
            var lookup = new Dictionary<Guid, ComplexField>();

            foreach (var item in ComplexFields)
            {
                lookup.Add(item.Id, item);
            }


            return lookup;
        }

        /// <summary>
        /// Retrieves all our define <see cref="BooleanField"/>s which are defined within our database as a <see cref="Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns></returns>
        public Dictionary<Guid, BooleanField> GetBooleanFieldsAsLookup()
        {
            var lookup = new Dictionary<Guid, BooleanField>();

            foreach (var item in BooleanFields)
            {
                lookup.Add(item.Id, item);
            }

            return lookup;
        }

        /// <summary>
        /// Retrieves the ids of the numeric, boolean and text fields which are defined within our database.
        /// </summary>
        /// <returns></returns>
        public List<Guid> GetAllFieldIds()
        {
            var allLookup = new List<Guid>();
            allLookup.AddRange(this.NumericFields.Select(x => x.Id));
            allLookup.AddRange(this.BooleanFields.Select(x => x.Id));
            // Complex field ids are not included in this list.
            allLookup.AddRange(this.TextualFields.Select(x => x.Id));

            return allLookup;
        }
    }
}
