/*
 * Holds one profile choice: DefaultValue stores the ShortName of an entry in AllProfiles, and the
 * index and object properties map between that name and the list for selection bindings. It is
 * built from a ProfileField model, where a non-empty ApplicationValue wins over ValueOverride, or
 * copied from another profile field with an optional new value. Only the index and object setters
 * mark the field overridden and dirty and call AfterValueChanged; the plain DefaultValue setter
 * just stores the name. TextDomain writes the profile names into a semicolon string and rebuilds
 * bare entries from one.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.MVVM;

namespace Dental.Utils.WorkTypes.Json
{
    public class DentalProfileField : DentalFieldBase
    {
        public const string TypeName = "ProfileField";

        private string? _defaultValue = string.Empty;

        public Guid RuleId { get; set; } = Guid.Empty;

        public DentalProfileField()
        {
            AllProfiles = new List<MaterialPropertyValuesCategory>();
        }

        public DentalProfileField(ProfileField overrideModel, Action? fieldChanged = null) : base(overrideModel)
        {
            RuleId = overrideModel.Rule;
            if (!string.IsNullOrEmpty(overrideModel?.ApplicationValue?.ShortName))
            {
                DefaultValue = overrideModel!.ApplicationValue!.ShortName;
            }
            else
            {
                DefaultValue = overrideModel?.ValueOverride?.ShortName;
            }
            IsAdvanced = overrideModel!.IsAdvanced!.Value;
            IsHiddenFromUser = overrideModel.IsHiddenFromUser!.Value;
            Mandatory = overrideModel.IsMandatory!.Value;
            RequiredForUplift = overrideModel.IsRequiredForUplift!.Value;
            // Each model profile is wrapped in a new MaterialPropertyValuesCategory, giving the
            // field its own list.
            AllProfiles = overrideModel.Profiles.Select(x => new MaterialPropertyValuesCategory(x)).ToList();
            HasOverrides = false;
            OriginalDefaultValue = overrideModel.ValueOverride;
            GroupShortName = overrideModel.GroupShortName;
            // Keeps whatever callback the base already holds when none is passed.
            _textFieldChanged = fieldChanged ?? _textFieldChanged;
        }

        public DentalProfileField(DentalProfileField field, string? value)
        {
            Id = field.Id;
            ShortName = field.ShortName;
            DisplayName = field.DisplayName;
            RuleId = field.RuleId;
            IsAdvanced = field.IsAdvanced;
            Mandatory = field.Mandatory;
            IsHiddenFromUser = field.IsHiddenFromUser;
            DefaultValue = field.DefaultValue;
            AllProfiles = field.AllProfiles.Select(x => new MaterialPropertyValuesCategory(x)).ToList();
            HasOverrides = false;
            // A non-empty value replaces the copied default directly in the backing field, with no
            // notification; null or empty keeps the source's default.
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
            // A field that isn't mandatory never fails. A mandatory value fails when blank, when
            // made only of hyphens such as "---", or (below) when made only of en dashes. A mix
            // such as "-–" passes.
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
                // Assigns without a change check and without touching HasOverrides or IsDirty; it
                // only tells the index binding to re-read.
                _defaultValue = value;
                CoreRaisePropertyChanged(nameof(DefaultValueIndex1));
            }
        }

        public List<MaterialPropertyValuesCategory> AllProfiles { get; set; }

        public int DefaultValueIndex1
        {
            get => AllProfiles.IndexOf(x => x.ShortName == DefaultValue);
            set
            {
                var profiles = AllProfiles;
                // Index -1, a missing list or an index at or past Count selects nothing. With [A,
                // B], 1 gives "B" and 5 clears the value.
                var selected = value == -1 || profiles == null || profiles.Count <= value ? null : profiles[value];
                string? newValue = selected?.ShortName;
                // An index of -1 on a non-empty list keeps a stored name instead of clearing it.
                if (value == -1 && profiles != null && profiles.Any() && _defaultValue != null)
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

        public MaterialPropertyValuesCategory? DefaultValueObject
        {
            get => AllProfiles.FirstOrDefault(x => x.ShortName == DefaultValue);
            set
            {
                // A null object clears the value. A change has the same effects as the index
                // setter.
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
            // Wraps each name in semicolons on both sides, so [A, B] becomes ";A;;B;". The setter
            // drops the empty entries and reads back A and B.
            get => AllProfiles.Aggregate(string.Empty, (text, profile) => text + ";" + profile.ShortName + ";");
            set
            {
                AllProfiles.Clear();
                foreach (var shortName in value!.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Rebuilt entries carry only their ShortName.
                    AllProfiles.Add(new MaterialPropertyValuesCategory { ShortName = shortName });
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
