/*
 * Wraps a MaterialProperty as a string-valued choice field. The constructor stores the raw value
 * and builds AllChoices, attaching a translation for the current SettingsStoreBase language where
 * one exists. The value can be set directly through DefaultValue, by list position through
 * DefaultValueIndex2, or by Choice through DefaultValueObject. All three write the same
 * _defaultValue, but only the last two mark HasOverrides and IsDirty before calling
 * AfterValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.WorkTypes.Json;



public class DentalMaterialProperty : DentalFieldBase
{
    public string DefaultValue
    {
        get => _defaultValue;
        set
        {
            // Ordinal comparison, so a difference in case counts as a change; null compared with
            // null counts as equal.
            bool changed = string.Compare(_defaultValue, value, StringComparison.Ordinal) != 0;
            _defaultValue = value;
            // Both derived views are notified even when the value is unchanged, but
            // AfterValueChanged runs only on a real change, and HasOverrides and IsDirty are left
            // untouched.
            CoreRaisePropertyChanged("DefaultValueObject");
            CoreRaisePropertyChanged(nameof(DefaultValueIndex2));
            if (changed)
            {
                this.AfterValueChanged();
            }
        }
    }



    public List<Choice> AllChoices
    {
        get => _allChoices;
    }

    public int DefaultValueIndex2
    {
        get => AllChoices.IndexOf(x => x.Value == DefaultValue);
        set
        {
            var values = _allChoices;
            // An index of -1 or one past the end maps to null. E.g. with three choices, 1 gives
            // the second choice's Value and 3 gives null.
            var tempValue = -1 == value || values == null || value >= values.Count
                ? null
                : values[value]?.Value;
            // With -1, the current value is kept when there are choices and a value exists; the
            // value becomes null only when the list is empty or the value is already null.
            if (value == -1)
            {
                if (values != null && values.Any() && _defaultValue != null)
                {
                    tempValue = _defaultValue;
                }
            }
            // Unlike the DefaultValue setter, this path marks HasOverrides and IsDirty.
            if (Set(ref _defaultValue, tempValue))
            {
                HasOverrides = true;
                IsDirty = true;
                this.AfterValueChanged();
            }

        }
    }

    public Choice DefaultValueObject
    {
        get => AllChoices.FirstOrDefault(x => x.Value == DefaultValue);
        set
        {
            if (Set(ref _defaultValue, value?.Value))
            {
                HasOverrides = true;
                IsDirty = true;
                this.AfterValueChanged();
            }

        }
    }
    public bool Mandatory { get; set; }

    public bool RequiredForUplift { get; set; }


    public override string TextValue
    {
        get => string.Empty;
        set { }
    }

    public override string TextDomain
    {
        get => string.Empty;
        set { }
    }

    public override string TextType
    {
        get => "MaterialField";
    }

    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string _defaultValue = String.Empty;
    private List<Choice> _allChoices = new List<Choice>();

    public DentalMaterialProperty(MaterialProperty property, Action fieldChanged = null) : base(property)
    {
        _defaultValue = property.Value;
        OriginalDefaultValue = property.Value;
        Mandatory = property.IsMandatory.Value;
        IsHiddenFromUser = property.HiddenFromUser.Value;
        RequiredForUplift = property.IsRequiredForUplift.Value;
        SetupChoicesWithTranslations(property);
        // A null callback keeps the shared one instead of clearing it.
        _textFieldChanged = fieldChanged ?? _textFieldChanged;

    }

    private void SetupChoicesWithTranslations(MaterialProperty property)
    {
        // The language is read once per construction, so the choices built here keep this
        // language's translation.
        var actualLanguage = SettingsStoreBase.Language;
        var choices = new List<Choice>();
        foreach (var originalChoice in property.AllChoices)
        {
            var newChoice = new Choice()
            {
                ShortName = originalChoice,
                DisplayName = originalChoice,
                Value = originalChoice
            };

            // Takes the first translation that matches both the language and the raw choice text;
            // a choice without one gets no Translations entry and keeps the raw text as its
            // display name.
            MaterialPropertyValueTranslation actualLanguageTranslation = property.PropertyValueTranslations.FirstOrDefault(x => x.Language == actualLanguage && x.Key == originalChoice);
            if (actualLanguageTranslation != null)
            {
                Translation newTranslationActual = new Translation()
                {
                    LanguageKey = actualLanguageTranslation.Language,
                    ShortName = actualLanguageTranslation.Key,
                    DefaultValue = newChoice.DisplayName,
                    Value = actualLanguageTranslation.Value
                };
                newChoice.Translations.Add(newTranslationActual);
            }

            choices.Add(newChoice);
            // Each choice points back to this field.
            newChoice.Parent = this;
        }

        _allChoices = choices;
    }

    /// <summary>
    /// A null original never counts as the default, so HasOverrides keeps whatever is assigned;
    /// otherwise the values are compared by their string forms.
    /// </summary>
    protected override bool IsSetToOriginalDefault()
    {
        if (OriginalDefaultValue == null)
        {
            return false;
        }
        if (DefaultValue == null)
        {
            if (OriginalDefaultValue == null)
            {
                return true;
            }
            return false;
        }
        if (DefaultValue.ToString() != OriginalDefaultValue.ToString())
        {
            return false;
        }
        return true;
    }

    protected override bool CopyFieldsTo(IPropertyChanged dst)
    {
        bool cloned = base.CopyFieldsTo(dst);
        if (dst is DentalMaterialProperty cloneT)
        {
            cloneT.OriginalDefaultValue = OriginalDefaultValue;
            // Goes through the destination's DefaultValue setter, which runs AfterValueChanged on
            // a change but does not set HasOverrides.
            cloneT.DefaultValue = DefaultValue;
            cloned = true;
        }
        return cloned;
    }


    public override bool CheckMandatoryFieldFailure()
    {
        if (!Mandatory)
        {
            return false;
        }
        var val = DefaultValue;
        if (string.IsNullOrEmpty(val))
        {
            return true;
        }
        // A mandatory value fails when it is null, empty or made only of '-' characters, e.g. "--"
        // fails while "-a" passes.
        return val.All(c => c.Equals('-'));
    }
}
