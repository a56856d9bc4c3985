/*
 * Boolean field variant that Create uses when the override model has no default value, so
 * DefaultValue may stay null. Its constructors fill the same members as DentalBooleanField but
 * always record OriginalDefaultValue and never register the change callback. The comparison of
 * null against the original comes from the inherited IsSetToOriginalDefault.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalNullableBooleanField : DentalBooleanField
    {
        public DentalNullableBooleanField()
        {
        }
        public DentalNullableBooleanField(BooleanOverrideModelWorkType overrideModel) : base()
        {
            Id = overrideModel.Id;
            ShortName = overrideModel.ShortName;
            this._defaultValue = overrideModel.DefaultValue.Value;
            IsAdvanced = overrideModel.AdvancedParameter.Value;
            this.IsHiddenFromUser = overrideModel.HiddenFromUser.Value;
            Mandatory = overrideModel.Mandatory;
            // The setter compares before OriginalDefaultValue is assigned below; the stored flag
            // is false either way.
            HasOverrides = false;

            OriginalDefaultValue = overrideModel.DefaultValue.Value;
        }
        public DentalNullableBooleanField(BooleanOverrideModelWorkType overrideModel, bool? value) : base()
        {
            Id = overrideModel.Id;
            ShortName = overrideModel.ShortName;
            IsAdvanced = overrideModel.AdvancedParameter.Value;
            this.IsHiddenFromUser = overrideModel.HiddenFromUser.Value;
            Mandatory = overrideModel.Mandatory;
            _defaultValue = value;
            HasOverrides = false;

            OriginalDefaultValue = overrideModel.DefaultValue.Value;
        }
        /// <summary>
        /// Copies an existing nullable field with a new value and the same original default;
        /// HasOverrides stays false.
        /// </summary>
        public DentalNullableBooleanField(DentalNullableBooleanField field, bool? value) : base()
        {
            this.Id = field.Id;
            this.ShortName = field.ShortName;
            this.IsAdvanced = field.IsAdvanced;
            this.IsHiddenFromUser = field.IsHiddenFromUser;
            this.Mandatory = field.Mandatory;
            _defaultValue = value;
            this.OriginalDefaultValue = field.OriginalDefaultValue;
        }
    }
}
