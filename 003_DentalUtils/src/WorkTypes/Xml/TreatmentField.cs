/*
 * Describes XML-serialized treatment fields whose text choices are grouped into named categories.
 * Property setters and category additions or removals mark the object dirty through SetDirty.
 * Clone builds an independent copy of the categories and choices, and GetAllValues flattens every
 * choice value into one list.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TreatmentField : Editable
    {
        private string _shortName = String.Empty;
        private string _defaultValue = String.Empty;
        private bool _enabledOnBothJaws = false;

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get
            { return _shortName; }
            set
            {
                _shortName = value;
                SetDirty();
            }
        }

        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue
        {
            get
            { return _defaultValue; }
            set
            {
                _defaultValue = value;
                SetDirty();
            }
        }

        [XmlElement(ElementName = "EnabledOnBothJaws")]
        public bool EnabledOnBothJaws
        {
            get
            { return _enabledOnBothJaws; }
            set
            {
                _enabledOnBothJaws = value;
                SetDirty();
            }
        }

        [XmlArray(ElementName = "FieldValues")]
        [XmlArrayItem(ElementName = "FieldValueCategory", Type = typeof(TreatmentFieldValueCategory))]
        public List<TreatmentFieldValueCategory> FieldValueCategories { get; set; }
        

        /// <summary>
        /// The category list is created on first use, since it starts null on a new field.
        /// </summary>
        public void AddTreatmentCategory(TreatmentFieldValueCategory category)
        {
            if (FieldValueCategories == null)
            {
                FieldValueCategories = new List<TreatmentFieldValueCategory>();
            }

            FieldValueCategories.Add(category);
            SetDirty();
        }

        public void RemoveTreatmentCategory(TreatmentFieldValueCategory category)
        {
            FieldValueCategories.Remove(category);
            SetDirty();
        }


        /// <summary>
        /// The copy's name gets a "Copy of " prefix, and Id is not copied, so it keeps Guid.Empty
        /// until set. Categories and choices are new objects, and each choice copies only its
        /// Value, so editing the copy leaves the source untouched.
        /// </summary>
        public TreatmentField Clone()
        {
            TreatmentField newOne = new TreatmentField();

            newOne.ShortName = "Copy of " + this.ShortName;
            newOne.EnabledOnBothJaws = this.EnabledOnBothJaws;
            newOne.DefaultValue = DefaultValue;

            newOne.FieldValueCategories = new List<TreatmentFieldValueCategory>();
            foreach (TreatmentFieldValueCategory category in FieldValueCategories)
            {
                TreatmentFieldValueCategory addCategory = new TreatmentFieldValueCategory();
                {
                    addCategory.ShortName = category.ShortName;
                    addCategory.TextChoices = new List<TextChoice>();

                    foreach (TextChoice tChoice in category.TextChoices)
                    {
                        TextChoice addTextChoice = new TextChoice();

                        addTextChoice.Value = tChoice.Value;
                        addCategory.TextChoices.Add(addTextChoice);
                    }

                    newOne.FieldValueCategories.Add(addCategory);
                }
            }

            return newOne;
        }

        /// <summary>
        /// Values come out category by category in list order; for example, categories holding [a,
        /// b] and [c] give [a, b, c]. A field without categories yields an empty list.
        /// </summary>
        public List<string> GetAllValues()
        {
            List<string> result = new List<string>();
            if (this.FieldValueCategories == null)
            {
                return result;
            }
            foreach (TreatmentFieldValueCategory category in this.FieldValueCategories)
            {
                foreach (TextChoice choice in category.TextChoices)
                {
                    result.Add(choice.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Categories are left out of this text.
        /// </summary>
        public override string ToString()
        {
            return "ShortName: " + ShortName + "  DefaultValue: " + DefaultValue + "  EnabledOnBothJaws: " + EnabledOnBothJaws;
        }
    }

    /// <summary>
    /// Named group of text choices whose XML lists them as Choice elements under TextChoices; its
    /// ShortName setter marks it dirty.
    /// </summary>
    public class TreatmentFieldValueCategory : Editable
    {
        private string _shortName = String.Empty;

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get
            { return _shortName; }
            set
            {
                _shortName = value;
                SetDirty();
            }
        }

        [XmlArray(ElementName = "TextChoices")]
        [XmlArrayItem(ElementName = "Choice", Type = typeof(TextChoice))]
        public List<TextChoice> TextChoices { get; set; }
    }
}
