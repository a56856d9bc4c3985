/*
 * An XML-serialized work type group whose display name and image path are looked up through
 * Resources from its ShortName and ImageKey.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    [System.ObsoleteAttribute("This namespace of the worktype configuration will not be further maintained")]
    public class WorkTypeGroup : Editable
    {
        #region Fields

        private string _shortName;

        [XmlIgnore]
        private bool _hasTreatment;

        #endregion Fields

        #region Properties

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get
            {
                return _shortName;
            }

            set
            {
                _shortName = value;
            }
        }

        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                // Resolved on every read, so a changed ShortName shows on the next read.
                return Resources.GetString(this.ShortName);
            }
        }

        [XmlElement(ElementName = "ImageKey")]
        public string ImageKey { get; set; }

        /// <summary>
        /// Has no setter, so XmlSerializer does not write it; only ImageKey is stored.
        /// </summary>
        public string ImagePath
        {
            get { return Resources.GetResource(ImageKey); }
        }

        [XmlIgnore]
        public bool HasTreatment
        {
            get
            { return _hasTreatment; }
            set
            {
                // Change notification is raised only when the value actually changes, and
                // HasTreatment is never serialized.
                if (_hasTreatment != value)
                {
                    _hasTreatment = value;
                    CoreRaisePropertyChanged("HasTreatment");
                }
            }
        }

        #endregion Properties
    }
}
