/*
 * Names a group of TextChoice values and manages its list, rejecting duplicate values and marking
 * itself dirty when a choice is added or removed. Property flattens these groups for lookup and
 * copies them through Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class PropertyValueCategory : Editable
    {

        [XmlElement(ElementName = "ShortName")]
        public string ShortName 
        {
            get => _shortName;
            set
            {
                _shortName = value;
                this.SetDirty();
            }
        }

        private string _shortName = string.Empty;

        [XmlArray(ElementName = "TextChoices")]
        [XmlArrayItem(ElementName = "Choice", Type = typeof(TextChoice))]
        public List<TextChoice> TextChoices { get; set; }

        public void AddTextChoice(TextChoice choice)
        {
            // The list is created on the first add, so a category deserialized without choices can
            // still accept one.
            if (this.TextChoices == null)
            {
                this.TextChoices = new List<TextChoice>();
            }

            // Values are compared with ordinal string equality, so "A" and "a" can both be added.
            // When the exception is thrown, the list and the dirty state are left unchanged.
            if (this.TextChoices.Exists(x => x.Value == choice.Value))
            {
                throw new InvalidOperationException("Cannot add a Value with the same name twice");
            }

            this.TextChoices.Add(choice);
            this.SetDirty();
        }

        public void RemoveTextChoice(TextChoice choice)
        {
            // List.Remove drops the first element that Equals the given choice. SetDirty runs even
            // when nothing was removed, and a null list throws.
            this.TextChoices.Remove(choice);
            this.SetDirty();
        }

        internal PropertyValueCategory Clone()
        {
            var copy = (PropertyValueCategory)this.MemberwiseClone();
            // A null list stays null in the copy; otherwise each choice is cloned, so the copy's
            // list shares no choice objects with this one.
            copy.TextChoices = this.TextChoices?.Select(x => x.Clone()).ToList();
            return copy;
        }
    }
}
