namespace Dental.Utils.WorkTypes.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommunityToolkit.WinUI;
    using Newtonsoft.Json;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a material which contains all associated properties which are defined as well within the internal backend.
    /// </summary>
    public class Material : Editable
    {
        private string _shortName = string.Empty;

        /// <summary>
        /// The unique id of our <see cref="Material"/>
        /// </summary>
        [XmlElement("Id")] public Guid Id { get; set; }

        /// <summary>
        /// Support axis
        /// </summary>
        [XmlElement("AxisSupport")] public Guid AxisSuport { get; set; } = Guid.Empty;

        /// <summary>
        /// The short name of our <see cref="Material"/>
        /// </summary>
        [XmlElement("ShortName")]
        public string ShortName
        {
            get => this._shortName;
            set
            {
                this._shortName = value;
                this.SetDirty();
            }
        }

        /// <summary>
        /// The image path which is assigned to our <see cref="Material"/>
        /// </summary>
        [XmlElement("ImageKey")]
        public string ImageKey { get; set; }

        /// <summary>
        /// The image path of our associated <see cref="Material"/>
        /// </summary>
        [XmlIgnore]
        public string ImagePath => Resources.GetResource(this.ImageKey);

        /// <summary>
        /// The description of our <see cref="Material"/>
        /// </summary>
        [XmlIgnore]
        public string Description => string.IsNullOrEmpty(this.ShortName) ? string.Empty : string.Empty;

        /// <summary>
        /// The displayname which is associated with our <see cref="Material"/> and can be used as caption as all localized strings are included.
        /// </summary>
        [XmlIgnore]
        public string DisplayName => Resources.GetStringOrDefault($"Material_{this.ShortName}", string.Empty);

        /// <summary>
        /// A <see cref="List{Property}"/> of user-defined properties.
        /// </summary>
        [XmlArray("Properties")]
        public List<Property> Properties { get; set; }

        public override string ToString()
        {
            return $"Material: {this.ShortName}";
        }

        public Material Clone()
        {
            // MemberwiseClone copies every field, so Id and the rest are shared values; only the
            // Properties list is rebuilt below.
            Material material = (Material)this.MemberwiseClone();
            
            // Each Property is cloned so the copy's list can be edited apart from the original.
            // Throws if Properties is null.
            material.Properties = material.Properties.Select(x => x.Clone()).ToList();

            return material;
        }
    }
}
