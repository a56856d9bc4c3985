/*
 * Wraps a NumericEnumerativeField as an int? choice among Options, together with textual
 * parameters that depend on the chosen value. DependentTextualParameters holds all of them, while
 * ShownDependentTextualParameters is rebuilt when the value changes. It keeps those parameters
 * with a ValueGroup whose ValueID equals the value's text, and each shown parameter gets that
 * group and its first choice. DefaultValue, DefaultValueIndex1 and DefaultValueObject write the
 * same _defaultValue, and only the last two set IsDirty and call AfterValueChanged. The copy
 * constructor can restore saved dependent values by short name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.WinUI;
using Dental.Utils.Core;

namespace Dental.Utils.WorkTypes.Json;



public class DentalNumericEnumerativeField : DentalFieldBase
{
    public DentalNumericEnumerativeField()
    {
        AllOptions = new List<Option>();
        DependentTextualParameters = new List<DependentTextualParameter>();
        ShownDependentTextualParameters = new ObservableCollection<DependentTextualParameter>();
    }

    public DentalNumericEnumerativeField(NumericEnumerativeField overrideModel, Action fieldChanged = null) :
        base(overrideModel)
    {
        ShownDependentTextualParameters = new ObservableCollection<DependentTextualParameter>();
        // A non-empty ApplicationValue short name wins over ValueOverride; with neither, the value
        // becomes 0, not null.
        if (!string.IsNullOrEmpty(overrideModel?.ApplicationValue?.ShortName))
        {
            // This goes through the setter, but DependentTextualParameters is assigned only
            // further down, so this assignment shows no parameters.
            DefaultValue = overrideModel.ApplicationValue!.Value;
        }
        else
        {
            DefaultValue = overrideModel?.ValueOverride?.Value ?? default(int);
        }



        IsAdvanced = overrideModel.IsAdvanced.Value;
        IsHiddenFromUser = overrideModel.IsHiddenFromUser.Value;
        Mandatory = overrideModel.IsMandatory.Value;
        RequiredForUplift = overrideModel.IsRequiredForUplift.Value;
        AllOptions = overrideModel.Options.Select(x => new Option(x)).ToList();
        // Clears the HasOverrides flag that the DefaultValue setter raised above.
        HasOverrides = false;
        IsDirty = false;
        // Stores the ValueOverride object rather than its Value; IsSetToOriginalDefault compares
        // the two through ToString.
        OriginalDefaultValue = overrideModel.ValueOverride;
        GroupShortName = overrideModel.GroupShortName;
        if (overrideModel.DependentParameterList != null && overrideModel.DependentParameterList.DependentTextualParameters != null && overrideModel.DependentParameterList.DependentTextualParameters.Any() == true)
        {
            DependentTextualParameters = overrideModel.DependentParameterList.DependentTextualParameters.Select(x => new DependentTextualParameter(x)).ToList();
        }
        // A null callback keeps the shared one instead of clearing it.
        _textFieldChanged = fieldChanged ?? _textFieldChanged;
    }





    /// <summary>
    /// DefaultValue is copied through the setter while DependentTextualParameters is still null,
    /// and a non-null value then overwrites _defaultValue directly. As a result,
    /// ShownDependentTextualParameters stays empty after this constructor.
    /// </summary>
    public DentalNumericEnumerativeField(DentalNumericEnumerativeField field, int? value, JsonDependentFields? dependentFields)
    {
        ShownDependentTextualParameters = new ObservableCollection<DependentTextualParameter>();
        Id = field.Id;
        ShortName = field.ShortName;
        DisplayName = field.DisplayName;
        IsAdvanced = field.IsAdvanced;
        Mandatory = field.Mandatory;
        IsHiddenFromUser = field.IsHiddenFromUser;
        DefaultValue = field.DefaultValue;
        AllOptions = field.AllOptions.Select(x => new Option(x)).ToList();
        if (field.DependentTextualParameters != null)
        {
            DependentTextualParameters = field.DependentTextualParameters.Select(x => new DependentTextualParameter(x)).ToList();

        }
        HasOverrides = false;

        if (value != null)
        {
            _defaultValue = value;
        }
        if (dependentFields != null && dependentFields.DependentTextualFields != null && DependentTextualParameters != null && dependentFields.DependentTextualFields.Any())
        {
            foreach (var depedentTextField in dependentFields.DependentTextualFields)
            {
                // Saved fields are matched to parameters by short name, ignoring case; saved
                // fields with no match are skipped.
                var textualParameter = DependentTextualParameters.FirstOrDefault(o => string.Compare(o.ShortName, depedentTextField.ShortName, StringComparison.OrdinalIgnoreCase) == 0);
                if (textualParameter != null)
                {
                    textualParameter.Value = depedentTextField.Value;
                }
            }

        }
        OriginalDefaultValue = field.OriginalDefaultValue;
        GroupShortName = field.GroupShortName;
    }

    public bool Mandatory { get; set; }
    public override bool CheckMandatoryFieldFailure()
    {
        if (!Mandatory)
        {
            return false;
        }
        // 0 is an accepted choice; only null fails.
        return DefaultValue == null;
    }
    public bool RequiredForUplift { get; set; }

    private int? _defaultValue;

    public int? DefaultValue
    {
        get => _defaultValue;
        set
        {
            if (Set(ref _defaultValue, value))
            {
                HasOverrides = true;
                // Only the index view is notified here; IsDirty and AfterValueChanged are left to
                // the other two setters.
                CoreRaisePropertyChanged(nameof(DefaultValueIndex1));

                if (DependentTextualParameters != null && DependentTextualParameters.Any())
                {
                    this.ShownDependentTextualParameters.UIClear();

                    // A parameter is shown when any of its ValueGroups has a ValueID equal to the
                    // value's text, e.g. value 2 shows parameters that have a group "2".
                    ShownDependentTextualParameters.UIAddRange(DependentTextualParameters.Where(w => w.ValueGroups.Any(a => a.ValueID == value!.Value.ToString())));
                    foreach (var paramter in ShownDependentTextualParameters)
                    {
                        paramter.CurrentValueGroup = paramter.ValueGroups.FirstOrDefault(f => f.ValueID == value!.Value.ToString());
                        // Each shown parameter is reset to the first choice of its matching group,
                        // or to null when that group has no choices.
                        paramter.Value = paramter.CurrentValueGroup.Choices.FirstOrDefault()?.ShortName;
                    }

                }
            }
        }
    }

    public List<Option> AllOptions { get; set; }

    public List<DependentTextualParameter> DependentTextualParameters { get; set; }

    public ObservableCollection<DependentTextualParameter> ShownDependentTextualParameters { get; set; }

    public int DefaultValueIndex1
    {
        get => AllOptions.IndexOf(x => x.Value == DefaultValue);
        set
        {
            var values = AllOptions;
            // An index of -1 or past the end maps to null; otherwise the Option at that index
            // supplies the value.
            var tempValue = -1 == value || values == null || value >= values.Count
                ? null
                : values[value]?.Value;
            // With -1, the current value is kept when there are options and a value exists.
            if (value == -1)
            {
                if (values != null && values.Any() && _defaultValue != null)
                {
                    tempValue = _defaultValue;
                }
            }
            if (Set(ref _defaultValue, tempValue))
            {
                if (DependentTextualParameters != null && DependentTextualParameters.Any())
                {
                    this.ShownDependentTextualParameters.UIClear();

                    // The tempValue null check means a null selection leaves no parameters shown.
                    ShownDependentTextualParameters.UIAddRange(DependentTextualParameters.Where(w => tempValue != null && w.ValueGroups.Any(a => a.ValueID == tempValue.Value.ToString())));
                    foreach (var paramter in ShownDependentTextualParameters)
                    {
                        paramter.CurrentValueGroup = paramter.ValueGroups.FirstOrDefault(f => f.ValueID == tempValue!.Value.ToString());
                        paramter.Value = paramter.CurrentValueGroup.Choices.FirstOrDefault()?.ShortName;
                    }

                }
                HasOverrides = true;
                IsDirty = true;
                this.AfterValueChanged();
            }

        }
    }

    public Option DefaultValueObject
    {
        get => AllOptions.FirstOrDefault(x => x.Value == DefaultValue);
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



    public override string TextValue
    {
        get => DefaultValue.ToString();
        // If Conversions.AsInt yields null, the current value is assigned back, which leaves it
        // unchanged.
        set => DefaultValue = Conversions.AsInt(value) ?? DefaultValue;
    }

    public override string TextDomain
    {
        // Joins the option short names, each preceded by ';', e.g. options A and B give ";A;B".
        get => AllOptions.Aggregate<Option, string>(string.Empty, (a, b) => (a + ";" + b.ShortName));
        set
        {
            AllOptions.Clear();
            // Empty entries are dropped, so the leading ';' the getter produces reads back as the
            // same names; the rebuilt options carry only ShortName.
            var choiceValues = value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var choice in choiceValues)
            {
                AllOptions.Add(new Option() { ShortName = choice });
            }
        }
    }

    public const string TypeName = "TextField";

    public override string TextType
    {
        get => TypeName;
    }

    /// <summary>
    /// A null original or a null value never counts as the default; otherwise the string forms are
    /// compared.
    /// </summary>
    protected override bool IsSetToOriginalDefault()
    {
        if (OriginalDefaultValue == null)
        {
            return false;
        }
        if (DefaultValue == null)
        {
            return false;
        }
        if (DefaultValue.ToString() != OriginalDefaultValue.ToString())
        {
            return false;
        }
        return true;
    }
}
