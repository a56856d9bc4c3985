/*
 * Boolean field model built from a BooleanOverrideModelWorkType. Create picks between this class
 * and DentalNullableBooleanField depending on whether the model has a default value. A change to
 * DefaultValue marks the field dirty, recomputes HasOverrides against OriginalDefaultValue and
 * fires the shared change callback.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public class DentalBooleanField : DentalFieldBase
    {
        private bool _mandatory;
        private bool _requiredForUplift;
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
        /// <summary>
        /// Starts as false rather than null, so a field built by the parameterless constructor
        /// reads false.
        /// </summary>
        protected bool? _defaultValue = false;
        public bool? DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                // HasOverrides is set to true here, but the base setter stores false again when
                // the new value matches OriginalDefaultValue. For example, with an original of
                // true, setting false and then true again leaves HasOverrides false.
                if (Set(ref _defaultValue, value))
                {
                    HasOverrides = true;
                    this.IsDirty = true;
                    _textFieldChanged?.Invoke();
                }
            }
        }

        public DentalBooleanField()
        {
        }
        /// <summary>
        /// Takes its value from the model default and registers fieldChanged as the shared static
        /// callback, replacing any callback set by an earlier field.
        /// </summary>
        public DentalBooleanField(BooleanOverrideModelWorkType overrideModel, System.Action fieldChanged) : base()
        {
            Id = overrideModel.Id;
            ShortName = overrideModel.ShortName;
            this._defaultValue = overrideModel.DefaultValue.Value;
            IsAdvanced = overrideModel.AdvancedParameter.Value;
            this.IsHiddenFromUser = overrideModel.HiddenFromUser.Value;
            Mandatory = overrideModel.Mandatory;
            HasOverrides = false;
            _textFieldChanged = fieldChanged;
        }
        /// <summary>
        /// Keeps the passed value but records the model default as OriginalDefaultValue, so later
        /// comparisons measure against the model rather than against the passed value. This
        /// constructor registers no callback.
        /// </summary>
        public DentalBooleanField(BooleanOverrideModelWorkType overrideModel, bool? value) : base()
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
        /// Copies an existing field with a new value; HasOverrides keeps its initial false because
        /// it is not assigned here.
        /// </summary>
        public DentalBooleanField(DentalBooleanField field, bool? value) : base()
        {
            this.Id = field.Id;
            this.ShortName = field.ShortName;
            this.IsAdvanced = field.IsAdvanced;
            this.IsHiddenFromUser = field.IsHiddenFromUser;
            this.Mandatory = field.Mandatory;
            _defaultValue = value;

            this.OriginalDefaultValue = field.OriginalDefaultValue;
        }

        /// <summary>
        /// If HasDefaultValue is true, a null value gives a field holding the model default with
        /// the callback registered, and a non-null value gives a field holding that value. If
        /// HasDefaultValue is false, a DentalNullableBooleanField is returned with or without the
        /// value, and fieldChanged is not used.
        /// </summary>
        public static DentalBooleanField Create(BooleanOverrideModelWorkType overrideModel, System.Action fieldChanged, bool? value = null)
        {
            if (overrideModel.HasDefaultValue)
            {
                if (value == null)
                {
                    return new DentalBooleanField(overrideModel, fieldChanged);
                }
                else
                {
                    return new DentalBooleanField(overrideModel, value);
                }
            }
            else
            {
                if (value == null)
                {
                    return new DentalNullableBooleanField(overrideModel);
                }
                else
                {
                    return new DentalNullableBooleanField(overrideModel, value);
                }
            }
        }

        /// <summary>
        /// Two nulls count as original. Otherwise OriginalDefaultValue is read as bool?, so a
        /// non-bool original becomes null. For example, an original of null with a value of false
        /// returns false, and an original of true with a value of true returns true.
        /// </summary>
        protected override bool IsSetToOriginalDefault()
        {
            if (OriginalDefaultValue == null && DefaultValue == null)
            {
                return true;
            }
            else if (DefaultValue != OriginalDefaultValue as bool?)
            {
                return false;
            }

            return true;
        }
    }
}
