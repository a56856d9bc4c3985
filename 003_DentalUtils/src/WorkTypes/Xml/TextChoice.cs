/*
 * Holds one selectable text value, which XmlSerializer writes as the element's text content, such
 * as <Choice>value</Choice>. Setting Value raises a change notification and marks the choice
 * dirty.
 */
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TextChoice : Editable
    {
        [XmlText]
        public string Value
        {
            get { return _value; }
            set { _value = value; CoreRaisePropertyChanged("Value"); this.SetDirty(); }
        }

        private string _value = string.Empty;

        internal TextChoice Clone()
        {
            return (TextChoice)this.MemberwiseClone();
        }
    }
}
