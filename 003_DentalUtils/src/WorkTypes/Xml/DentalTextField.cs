/*
 * Text field model for a work type whose value is chosen from a list of text choices taken from
 * the override model's global parameter. Selecting a choice through DefaultValueObject marks the
 * field dirty, recomputes HasOverrides and fires the shared change callback. The copy constructor
 * builds an independent copy without registering a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalTextField : DentalFieldBase
    {
        private bool _mandatory;
        public bool Mandatory
        {
            get
            {
                return _mandatory;
            }
            set
            {
                _mandatory = value;
            }
        }
        private bool _requiredForUplift;
        public bool RequiredForUplift
        {
            get
            {
                return _requiredForUplift;
            }
            set
            {
                _requiredForUplift = value;
            }
        }

        private string _defaultValue = string.Empty;
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            // Plain setter: no dirty flag, override check or callback.
            set
            {
                _defaultValue = value;
            }
        }
        private List<TextChoice> _allChoices;
        public List<TextChoice> AllChoices
        {
            get
            {
                return _allChoices;
            }
        }
        public TextChoice DefaultValueObject
        {
            get
            {
                return AllChoices.FirstOrDefault(x => x.Value == DefaultValue);
            }
            set
            {
                // A null choice stores null, unlike DentalMaterialProperty, which stores an empty
                // string.
                if (Set(ref _defaultValue, value?.Value))
                {
                    HasOverrides = true;
                    this.IsDirty = true;
                    _textFieldChanged?.Invoke();
                }
            }
        }
        public Guid RuleId { get; set; } = Guid.Empty;
        public DentalTextField(TextOverrideModelWorkType overrideModel, System.Action fieldChanged) : base()
        {
            Id = overrideModel.Id;
            RuleId = overrideModel.GlobalParameter.RuleId;
            ShortName = overrideModel.ShortName;
            // The starting value comes from GlobalParameter.DefaultValue, while
            // OriginalDefaultValue comes from overrideModel.DefaultValue.Value, so the two may
            // differ from the outset.
            _defaultValue = overrideModel.GlobalParameter.DefaultValue;
            IsAdvanced = overrideModel.AdvancedParameter.Value;
            IsHiddenFromUser = overrideModel.HiddenFromUser.Value;
            Mandatory = overrideModel.Mandatory;
            _allChoices = overrideModel.GlobalParameter.AllChoices.Select(x => new TextChoice() { Value = x.Value }).ToList();
            HasOverrides = false;
            OriginalDefaultValue = overrideModel.DefaultValue.Value;
            // Replaces the static callback for every field.
            _textFieldChanged = fieldChanged;
        }
        public DentalTextField(DentalTextField field)
        {
            Id = field.Id;
            RuleId = field.RuleId;
            ShortName = field.ShortName;
            IsAdvanced = field.IsAdvanced;
            Mandatory = field.Mandatory;
            RequiredForUplift = field.RequiredForUplift;
            IsHiddenFromUser = field.IsHiddenFromUser;
            _defaultValue = field.DefaultValue;
            // Builds new TextChoice objects, so edits to one list leave the other field's list
            // unchanged.
            _allChoices = field.AllChoices.Select(x => new TextChoice() { Value = x.Value }).ToList();
            HasOverrides = false;
            OriginalDefaultValue = field.OriginalDefaultValue;
        }

        protected override bool IsSetToOriginalDefault()
        {
            if (OriginalDefaultValue == null)
            {
                return false;
            }
            // A null DefaultValue yields null here and so differs from any original string.
            if (DefaultValue?.ToString() != OriginalDefaultValue.ToString())
            {
                return false;
            }
            return true;
        }
    }
}
