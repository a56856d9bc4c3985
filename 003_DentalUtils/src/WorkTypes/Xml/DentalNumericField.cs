/*
 * Numeric field model whose value, limits, step and unit come from a NumericOverrideModelMaterial
 * or are copied from another field. Only DefaultValue is settable from outside. A change marks the
 * field dirty and flags an override unless the new value equals the model's default. Limits and
 * step are stored for readers and are not applied to DefaultValue here.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public sealed class DentalNumericField : DentalFieldBase
    {
        private double? _maxValue;
        public double? MaxValue
        {
            get
            {
                return _maxValue;
            }
            private set
            {
                _maxValue = value;
            }
        }
        private double? _minValue;
        public double? MinValue
        {
            get
            {
                return _minValue;
            }
            private set
            {
                _minValue = value;
            }
        }
        private double? _stepSize;
        public double? StepSize
        {
            get
            {
                return _stepSize;
            }
            private set
            {
                _stepSize = value;
            }
        }
        private double? _value;
        public double? DefaultValue
        {
            get
            {
                return _value;
            }
            set
            {
                // Unlike the boolean and text fields, a change here fires no shared callback.
                if (Set(ref _value, value))
                {
                    HasOverrides = true;
                    this.IsDirty = true;
                }
            }
        }
        public string Unit { get; private set; }

        public DentalNumericField() { }

        public DentalNumericField(NumericOverrideModelMaterial overrideModel) : base()
        {
            this.Id = overrideModel.Id;
            this.ShortName = overrideModel.ShortName;
            this._maxValue = overrideModel.MaxValue.Value;
            this._minValue = overrideModel.MinValue.Value;
            this._stepSize = overrideModel.StepSize.Value;
            this.Unit = overrideModel.Unit;
            // A null AdvancedParameter or HiddenFromUser value counts as false.
            IsAdvanced = overrideModel.AdvancedParameter.Value ?? false;
            IsHiddenFromUser = overrideModel.HiddenFromUser.Value ?? false;
            _value = overrideModel.DefaultValue.Value;
            HasOverrides = false;

            OriginalDefaultValue = overrideModel.DefaultValue.Value;
        }
        /// <summary>
        /// Holds the given value while OriginalDefaultValue still comes from the model. A later
        /// HasOverrides assignment therefore compares against the model default: a value of 2.5
        /// against a model default of 2.0 counts as an override.
        /// </summary>
        public DentalNumericField(NumericOverrideModelMaterial overrideModel, double value) : base()
        {
            this.Id = overrideModel.Id;
            this.ShortName = overrideModel.ShortName;
            this._maxValue = overrideModel.MaxValue.Value;
            this._minValue = overrideModel.MinValue.Value;
            this._stepSize = overrideModel.StepSize.Value;
            this.Unit = overrideModel.Unit;
            IsAdvanced = overrideModel.AdvancedParameter.Value ?? false;
            IsHiddenFromUser = overrideModel.HiddenFromUser.Value ?? false;
            _value = value;
            HasOverrides = false;

            OriginalDefaultValue = overrideModel.DefaultValue.Value;
        }
        /// <summary>
        /// Copies through the private setters. HasOverrides is assigned false, which stores false
        /// in either branch of the setter.
        /// </summary>
        public DentalNumericField(DentalNumericField field, double value)
        {
            this.Id = field.Id;
            this.ShortName = field.ShortName;
            this.MaxValue = field.MaxValue;
            this.MinValue = field.MinValue;
            this.StepSize = field.StepSize;
            this.Unit = field.Unit;
            this.IsHiddenFromUser = field.IsHiddenFromUser;
            this.IsAdvanced = field.IsAdvanced;
            _value = value;
            this.HasOverrides = false;

            this.OriginalDefaultValue = field.OriginalDefaultValue;
        }

        protected override bool IsSetToOriginalDefault()
        {
            if (OriginalDefaultValue == null)
            {
                return false;
            }
            // A boxed double? reads back as double? or null. For example, an original of 0.5 with
            // a value of 0.5 returns true, and a value of null returns false.
            if (DefaultValue != OriginalDefaultValue as double?)
            {
                return false;
            }
            return true;
        }
    }
}
