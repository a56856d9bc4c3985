/*
 * Defines a global text parameter: display flags, a default stored as a string, and ChoiceGroups
 * that each hold TextChoice lists. AllChoices, DefaultValueObject and GetAllAvailableChoices all
 * walk ChoiceGroups in order and rebuild their results on every call, so they always reflect the
 * current groups. Most setters go through the base class's Set helper. TextOverrideModelBase wraps
 * an instance of this class as its global layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TextField : Editable, IDependentField
    {
        private string _shortName = string.Empty;
        private bool _hiddenFromUser;
        private bool _mandatory;
        private bool _requiredForUplift;
        private bool _advancedParameter;
        private string _defaultValue = string.Empty;
        
        [XmlElement("Rule")]
        public Guid RuleId { get; set; } = Guid.Empty;

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlIgnore]
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(ShortName))
                {
                    var templateNameToCheck = string.Empty;
                    if (string.IsNullOrEmpty(templateNameToCheck))
                        return ShortName;
                    else
                        return templateNameToCheck;
                }
                else
                    return ShortName;
            }
        }

        /// <summary>
        /// Reports the runtime type, so an instance of a subclass yields the subclass's name.
        /// </summary>
        [XmlIgnore]
        public string TypeName => GetType().Name;

        [XmlElement(ElementName = "ShortName")]
        public string ShortName
        {
            get { return _shortName; }
            set { Set(ref _shortName, value); }
        }

        [XmlElement(ElementName = "HiddenFromUser")]
        public bool HiddenFromUser
        {
            get { return _hiddenFromUser; }
            set { Set(ref _hiddenFromUser, value); }
        }

        [XmlElement(ElementName = "Mandatory")]
        public bool Mandatory
        {
            get { return _mandatory; }
            set { Set(ref _mandatory, value); }
        }

        [XmlElement(ElementName = "RequiredForUplift")]
        public bool RequiredForUplift
        {
            get { return _requiredForUplift; }
            set { _requiredForUplift = value; }
        }

        [XmlElement(ElementName = "AdvancedParameter")]
        public bool AdvancedParameter
        {
            get { return _advancedParameter; }
            set { Set(ref _advancedParameter, value); }
        }

        [XmlElement(ElementName = "DefaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { Set(ref _defaultValue, value); }
        }

        /// <summary>
        /// Evaluated again on every read; the first choice whose Value equals DefaultValue wins,
        /// and the result is null when none matches.
        /// </summary>
        [XmlIgnore]
        public TextChoice? DefaultValueObject => AllChoices.FirstOrDefault(x => x.Value == this.DefaultValue);

        /// <summary>
        /// ChoiceGroups and each group's TextChoices must be non-null, or the loop throws
        /// NullReferenceException. XmlIgnore keeps this derived list out of the XML.
        /// </summary>
        [XmlIgnore]
        public List<TextChoice> AllChoices
        {
            get
            {
                List<TextChoice> choices = new List<TextChoice>();
                foreach (var choiceGroup in ChoiceGroups)
                {
                    foreach (var choice in choiceGroup.TextChoices)
                    {
                        choices.Add(choice);
                    }
                }
                return choices;
            }
        }
        [XmlArray("ChoiceGroups")]
        [XmlArrayItem("ChoiceGroup", Type = typeof(ChoiceGroup))]
        public List<ChoiceGroup> ChoiceGroups { get; set; }

        /// <summary>
        /// Builds a new field whose ShortName is prefixed ("Shade" becomes "Copy of Shade"), with
        /// new ChoiceGroup and TextChoice objects copied by value, so edits to the copy never touch
        /// the original's choices. Id, RuleId and RequiredForUplift are not copied, so the copy has
        /// Guid.Empty for both ids and false for the flag.
        /// </summary>
        public TextField Clone()
        {
            var newTextField = new TextField();
            newTextField.ShortName = "Copy of " + this.ShortName;
            newTextField.HiddenFromUser = HiddenFromUser;
            newTextField.AdvancedParameter = AdvancedParameter;
            newTextField.DefaultValue = this.DefaultValue;
            newTextField.Mandatory = Mandatory;
            newTextField.ChoiceGroups = new List<ChoiceGroup>();

            foreach (var choiceGroup in ChoiceGroups)
            {
                var newChoiceGroup = new ChoiceGroup();
                newChoiceGroup.ShortName = choiceGroup.ShortName;
                newChoiceGroup.TextChoices = new List<TextChoice>();
                foreach (var textChoice in choiceGroup.TextChoices)
                {
                    var newTextChoice = new TextChoice
                    {
                        Value = textChoice.Value
                    };
                    newChoiceGroup.TextChoices.Add(newTextChoice);
                }
                newTextField.ChoiceGroups.Add(newChoiceGroup);
            }
            return newTextField;
        }

        /// <summary>
        /// Returns the Value strings in the same order as AllChoices; a value that appears in
        /// several groups is kept each time.
        /// </summary>
        public List<string> GetAllAvailableChoices()
        {
            var choices = new List<string>();

            foreach (var choiceGroup in ChoiceGroups)
            {
                foreach (var choice in choiceGroup.TextChoices)
                {
                    choices.Add(choice.Value);
                }
            }
            return choices;
        }

        /// <summary>
        /// The summary leaves out Id, RuleId, Mandatory and the choice lists.
        /// </summary>
        public override string ToString()
        {
            return $"ShortName: {ShortName} | HiddenFromUser: {HiddenFromUser} | AdvancedParameter: {AdvancedParameter} | DefaultValue: {DefaultValue}";
        }
    }
}
