/*
 * Holds one text choice whose DefaultValue is the ShortName of an entry in AllChoices, with index
 * and object properties that map between that name and the list for selection bindings. The model
 * constructor prefers a non-empty ApplicationValue over ValueOverride. When a material id and a
 * restriction list are given, it keeps only the choices allowed for that material and falls back
 * to the first allowed choice when the default is filtered out. Changing DefaultValue marks the
 * field overridden, and the index and object setters also mark it dirty and call
 * AfterValueChanged. TextDomain writes the choice names into a semicolon string and rebuilds bare
 * choices from one.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.MVVM;

namespace Dental.Utils.WorkTypes.Json
{
    public class DentalTextField : DentalFieldBase
    {
        public const string TypeName = "TextField";

        private string? _defaultValue = string.Empty;

        public Guid RuleId { get; set; } = Guid.Empty;

        public DentalTextField()
        {
            AllChoices = new List<Choice>();
        }

        public DentalTextField(TextField overrideModel, Guid? materialID = null, Action? fieldChanged = null) : base(overrideModel)
        {
            RuleId = overrideModel.Rule;
            if (!string.IsNullOrEmpty(overrideModel?.ApplicationValue?.ShortName))
            {
                DefaultValue = overrideModel!.ApplicationValue!.ShortName;
            }
            else
            {
                // Assigned through the setter, which sets HasOverrides; it is reset to false
                // further down.
                DefaultValue = overrideModel?.ValueOverride?.ShortName;
            }
            // IsAdvanced, IsHiddenFromUser, IsMandatory, IsRequiredForUplift and
            // IsRenderedAsNumericalField must be non-null on the model, since .Value on a null
            // throws InvalidOperationException.
            IsAdvanced = overrideModel!.IsAdvanced!.Value;
            IsHiddenFromUser = overrideModel.IsHiddenFromUser!.Value;
            Mandatory = overrideModel.IsMandatory!.Value;
            RequiredForUplift = overrideModel.IsRequiredForUplift!.Value;
            // Filtering runs only when both a material id and a restriction list exist; otherwise
            // every choice is copied.
            if (materialID.HasValue && overrideModel.MaterialRestrictionList != null)
            {
                AllChoices = new List<Choice>();
                foreach (var choice in overrideModel.Choices)
                {
                    // Choices without a restriction name are always kept.
                    if (choice.MaterialRestrictionNameProperty.Value == null)
                    {
                        AllChoices.Add(choice);
                    }
                    else
                    {
                        // A restricted choice survives only if a restriction with the same
                        // ShortName lists this material, so an unknown restriction name drops it.
                        // This path adds the model's own Choice objects, while the unfiltered path
                        // copies them.
                        var restriction = overrideModel.MaterialRestrictionList.FirstOrDefault(x => x.ShortName == choice.MaterialRestrictionNameProperty.Value);
                        if (restriction != null && restriction.AllowedMaterials.Contains(materialID ?? Guid.Empty))
                        {
                            AllChoices.Add(choice);
                        }
                    }
                }
            }
            else
            {
                AllChoices = overrideModel.Choices.Select(x => new Choice(x)).ToList();
            }
            HasOverrides = false;
            OriginalDefaultValue = overrideModel.ValueOverride;
            // Runs after HasOverrides was reset, so when the default was filtered out and
            // replaced, the field starts as overridden. Example: default "X" with remaining
            // choices [A, B] becomes "A". An empty default or an empty list is left alone.
            if (materialID.HasValue && overrideModel.MaterialRestrictionList != null && !string.IsNullOrEmpty(DefaultValue)
                && AllChoices.Any() && !AllChoices.Any(x => x.ShortName == DefaultValue))
            {
                DefaultValue = AllChoices.FirstOrDefault()!.ShortName;
            }
            GroupShortName = overrideModel.GroupShortName;
            _textFieldChanged = fieldChanged ?? _textFieldChanged;
            IsRenderedAsNumericalField = overrideModel.IsRenderedAsNumericalField!.Value;
        }

        public DentalTextField(DentalTextField field, string? value)
        {
            Id = field.Id;
            ShortName = field.ShortName;
            DisplayName = field.DisplayName;
            RuleId = field.RuleId;
            IsAdvanced = field.IsAdvanced;
            Mandatory = field.Mandatory;
            IsHiddenFromUser = field.IsHiddenFromUser;
            // The setter sets HasOverrides here, and it is reset just below.
            DefaultValue = field.DefaultValue;
            AllChoices = field.AllChoices.Select(x => new Choice(x)).ToList();
            HasOverrides = false;
            // A non-empty value replaces the copied default directly, with no notification; null
            // or empty keeps the source's default.
            if (!string.IsNullOrEmpty(value))
            {
                _defaultValue = value;
            }
            OriginalDefaultValue = field.OriginalDefaultValue;
            GroupShortName = field.GroupShortName;
            IsRenderedAsNumericalField = field.IsRenderedAsNumericalField;
        }

        public bool Mandatory { get; set; }

        public override bool CheckMandatoryFieldFailure()
        {
            if (!Mandatory)
                return false;

            var value = DefaultValue;
            // A mandatory field fails when blank, all hyphens or all en dashes, such as "--" or
            // "––"; mixed dashes pass.
            if (string.IsNullOrWhiteSpace(value) || value.All(c => c.Equals('-')))
                return true;

            return value.All(c => c.Equals('–'));
        }

        public bool RequiredForUplift { get; set; }

        public bool IsRenderedAsNumericalField { get; protected set; }

        public string? DefaultValue
        {
            get => _defaultValue;
            set
            {
                // Only a real change sets HasOverrides. Unlike the index and object setters, it
                // leaves IsDirty and AfterValueChanged alone.
                if (Set(ref _defaultValue, value))
                {
                    HasOverrides = true;
                    CoreRaisePropertyChanged(nameof(DefaultValueIndex1));
                }
            }
        }

        public List<Choice> AllChoices { get; set; }

        public int DefaultValueIndex1
        {
            get => AllChoices.IndexOf(x => x.ShortName == DefaultValue);
            set
            {
                var choices = AllChoices;
                // Index -1, a missing list or an index at or past Count yields no choice. With [A,
                // B], 0 gives "A" and 2 clears the value.
                var selected = value == -1 || choices == null || choices.Count <= value ? null : choices[value];
                string? newValue = selected?.ShortName;
                // An index of -1 on a non-empty list keeps the stored name instead of clearing it.
                if (value == -1 && choices != null && choices.Any() && _defaultValue != null)
                {
                    newValue = _defaultValue;
                }
                if (Set(ref _defaultValue, newValue, nameof(DefaultValueIndex1)))
                {
                    HasOverrides = true;
                    IsDirty = true;
                    AfterValueChanged();
                }
            }
        }

        public Choice? DefaultValueObject
        {
            get => AllChoices.FirstOrDefault(x => x.ShortName == DefaultValue);
            set
            {
                // A null choice clears the value. A change marks the field dirty, as the index
                // setter does.
                if (Set(ref _defaultValue, value?.ShortName, nameof(DefaultValueObject)))
                {
                    HasOverrides = true;
                    IsDirty = true;
                    AfterValueChanged();
                }
            }
        }

        public override string? TextValue
        {
            get => DefaultValue?.ToString();
            set => DefaultValue = value;
        }

        public override string? TextDomain
        {
            // Prefixes each name with a semicolon, so [A, B] becomes ";A;B", and the setter drops
            // the leading empty entry.
            get => AllChoices.Aggregate(string.Empty, (text, choice) => text + ";" + choice.ShortName);
            set
            {
                AllChoices.Clear();
                foreach (var shortName in value!.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Rebuilt choices carry only their ShortName.
                    AllChoices.Add(new Choice { ShortName = shortName });
                }
            }
        }

        public override string TextType => TypeName;

        protected override bool IsSetToOriginalDefault()
        {
            // Both must be present; they are then compared by their ToString text.
            if (OriginalDefaultValue is null || DefaultValue is null)
                return false;

            if (DefaultValue.ToString() != OriginalDefaultValue.ToString())
                return false;

            return true;
        }
    }
}
