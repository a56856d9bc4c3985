/*
 * Holds one numeric work-type setting: a nullable value kept in _value, with an optional minimum,
 * maximum and step, built from a NumericField model or copied from another DentalNumericField. The
 * bounds and step gate the increment and decrement commands. Their can-execute checks read the
 * backing fields directly, so each bound or value setter re-raises CanExecuteChanged on both
 * commands. DefaultValue is the write path that marks the field overridden and dirty, while the
 * constructors write _value directly so a new field starts without overrides. TextValue and
 * TextDomain turn the value and the "min;max;step" domain into strings and back, and
 * ValidatedValue clamps input into the bounds before storing it.
 */
#nullable enable

using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public sealed class DentalNumericField : DentalFieldBase
    {
        public const string TypeName = "NumericField";

        private ePresetType _presetType;
        private double? _maxValue;
        private double? _minValue;
        private double? _stepSize;
        private double? _value;
        private bool _requiredForUplift;

        /// <summary>
        /// Only creates the commands; with value, bounds and step all null, both commands report
        /// that they cannot execute.
        /// </summary>
        public DentalNumericField()
        {
            IncrementCmd = new RelayCommand(RCCA(nameof(IncrementCmd)), new(() => { return CanIncrement(); }), () => { IncrementImpl(); });
            DecrementCmd = new RelayCommand(RCCA(nameof(DecrementCmd)), new(() => { return CanDecrement(); }), () => { DecrementImpl(); });
        }
         public double? MaxValue
        {
            get => _maxValue;
            private set
            {
                // The maximum feeds CanIncrement and the minimum feeds CanDecrement, so a change
                // to any bound or the step re-evaluates both commands; assigning an unchanged
                // value raises nothing.
                if (Set(ref _maxValue, value))
                {
                    IncrementCmd.RaiseCanExecuteChanged();
                    DecrementCmd.RaiseCanExecuteChanged();
                }
            }
        }
        public ePresetType PresetType
        {
            get => _presetType;
            set
            {
                if (Set(ref _presetType, value))
                {
                    // IsPreset is derived from PresetType, so its change notification has to be
                    // raised here by hand.
                    CoreRaisePropertyChanged(nameof(IsPreset));
                }
            }
        }
        public bool IsPreset => PresetType != ePresetType.NoPreset;
        public double? MinValue
        {
            get => _minValue;
            private set
            {
                if (Set(ref _minValue, value))
                {
                    IncrementCmd.RaiseCanExecuteChanged();
                    DecrementCmd.RaiseCanExecuteChanged();
                }
            }
        }
        public double? StepSize
        {
            get => _stepSize;
            private set
            {
                if (Set(ref _stepSize, value))
                {
                    IncrementCmd.RaiseCanExecuteChanged();
                    DecrementCmd.RaiseCanExecuteChanged();
                }
            }
        }
        public double? DefaultValue
        {
            get => _value;
            set
            {
                // A real change marks the field overridden and dirty and notifies through
                // InvokeFieldValueChanged. It refreshes both commands, because the value is
                // compared against the bounds, and tells bindings on ValidatedValue, which shares
                // _value, to re-read.
                if (Set(ref _value, value))
                {
                    InvokeFieldValueChanged();
                    HasOverrides = true;
                    IsDirty = true;
                    IncrementCmd.RaiseCanExecuteChanged();
                    DecrementCmd.RaiseCanExecuteChanged();
                    CoreRaisePropertyChanged(nameof(ValidatedValue));
                }
            }
        }
        public bool RequiredForUplift
        {
            get => _requiredForUplift;
            // Unlike the other settable properties, this raises no change notification.
            set => _requiredForUplift = value;
        }
        public string? Unit { get; private set; }

        public DentalNumericField(NumericField overrideModel) : base(overrideModel)
        {
            IncrementCmd = new RelayCommand(RCCA(nameof(IncrementCmd)), new(() => { return CanIncrement(); }), () => { IncrementImpl(); });
            DecrementCmd = new RelayCommand(RCCA(nameof(DecrementCmd)), new(() => { return CanDecrement(); }), () => { DecrementImpl(); });

            // The value itself is written to _value below rather than through DefaultValue, so
            // construction does not set HasOverrides or IsDirty or fire InvokeFieldValueChanged.
            MaxValue = overrideModel.MaxValueOverride;
            MinValue = overrideModel.MinValueOverride;
            StepSize = overrideModel.StepSizeOverride;
            if (overrideModel.ApplicationValue.HasValue)
            {
                // override value could be changed by plugin code
                _value = overrideModel.ApplicationValue;
            }
            else
            {
                // Used when the model carries no ApplicationValue; it may itself be null, which
                // leaves both commands disabled.
                _value = overrideModel.ValueOverride;
            }
            Unit = overrideModel.Unit;

            // IsAdvanced, IsHiddenFromUser and IsRequiredForUplift must be non-null on the model,
            // since .Value on a null throws InvalidOperationException.
            IsAdvanced = overrideModel.IsAdvanced!.Value;
            IsHiddenFromUser = overrideModel.IsHiddenFromUser!.Value;
            HasOverrides = false;
            // Keeps the model's ValueOverride, not ApplicationValue, as the reference that
            // IsSetToOriginalDefault compares against.
            OriginalDefaultValue = overrideModel.ValueOverride;
            RequiredForUplift = overrideModel.IsRequiredForUplift!.Value;
            GroupShortName = overrideModel.GroupShortName;
        }

        /// <summary>
        /// Same as the model constructor, except that the caller's value replaces both
        /// ApplicationValue and ValueOverride as the starting value.
        /// </summary>
        public DentalNumericField(NumericField overrideModel, double value) : base(overrideModel)
        {
            IncrementCmd = new RelayCommand(RCCA(nameof(IncrementCmd)), new(() => { return CanIncrement(); }), () => { IncrementImpl(); });
            DecrementCmd = new RelayCommand(RCCA(nameof(DecrementCmd)), new(() => { return CanDecrement(); }), () => { DecrementImpl(); });
            MaxValue = overrideModel.MaxValueOverride;
            MinValue = overrideModel.MinValueOverride;
            StepSize = overrideModel.StepSizeOverride;
            Unit = overrideModel.Unit;
            IsAdvanced = overrideModel.IsAdvanced!.Value;
            IsHiddenFromUser = overrideModel.IsHiddenFromUser!.Value;
            _value = value;
            HasOverrides = false;
            OriginalDefaultValue = overrideModel.ValueOverride;
            RequiredForUplift = overrideModel.IsRequiredForUplift!.Value;
            GroupShortName = overrideModel.GroupShortName;
        }


        /// <summary>
        /// Copies another field's settings but takes a new value. The source must have its minimum,
        /// maximum and step set, because each is read with .Value and a null throws
        /// InvalidOperationException.
        /// </summary>
        public DentalNumericField(DentalNumericField field, double value)
        {
            IncrementCmd = new RelayCommand(RCCA(nameof(IncrementCmd)), new(() => { return CanIncrement(); }), () => { IncrementImpl(); });
            DecrementCmd = new RelayCommand(RCCA(nameof(DecrementCmd)), new(() => { return CanDecrement(); }), () => { DecrementImpl(); });
            Id = field.Id;
            ShortName = field.ShortName;
            MaxValue = field.MaxValue!.Value;
            MinValue = field.MinValue!.Value;
            StepSize = field.StepSize!.Value;
            Unit = field.Unit;
            IsHiddenFromUser = field.IsHiddenFromUser;
            IsAdvanced = field.IsAdvanced;
            _value = value;
            HasOverrides = false;
            OriginalDefaultValue = field.OriginalDefaultValue;
            RequiredForUplift = field.RequiredForUplift;
            GroupShortName = field.GroupShortName;
        }

        protected override bool IsSetToOriginalDefault()
        {
            // A missing original never counts as being at the original.
            if (OriginalDefaultValue is null)
                return false;

            // The original is read as double?, which gives null when it holds something else, and
            // the two are compared with the lifted != operator, so a null value equals a null
            // result.
            if (DefaultValue != OriginalDefaultValue as double?)
                return false;

            return true;
        }

        protected override bool CopyFieldsTo(IPropertyChanged dst)
        {
            // The result is true whenever dst is a numeric field, even if the base copy reported
            // false.
            bool copyOk = base.CopyFieldsTo(dst);

            if (dst is DentalNumericField field)
            {
                field.OriginalDefaultValue = OriginalDefaultValue;
                // Assigned through the setter, so on a real change dst is also marked overridden
                // and dirty, and its commands refresh.
                field.DefaultValue = DefaultValue;
                copyOk = true;
            }

            return copyOk;
        }

        public override bool IsReadonly
        {
            get
            {
                // A field whose bounds meet is read-only: min 2 and max 2 leave no room to step.
                // With either bound missing, the field stays editable.
                if (_maxValue.HasValue && _minValue.HasValue)
                {
                    return (_maxValue.Value.Equals(_minValue.Value));
                }

                return false;
            }
        }
        public override string? TextValue
        {
            get
            {
                return DefaultValue.ToFileString();
            }
            set
            {
                var tmp = value.AsFileDouble();
                // When parsing gives null, the current value is kept, so such a text changes
                // nothing.
                DefaultValue = tmp.HasValue ? tmp : DefaultValue;
            }
        }
        public override string? TextDomain
        {
            get
            {
                // Produces three parts in the order min;max;step, which the setter reads back in
                // the same order.
                return $"{MinValue.ToFileString()};{MaxValue.ToFileString()};{StepSize.ToFileString()}";
            }
            set
            {
                // Empty entries are dropped before counting. So "0;10;0.5" sets min 0, max 10 and
                // step 0.5, while "0;;0.5" gives two parts and is ignored as a whole.
                var splitArr = value!.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitArr.Length != 3)
                {
                    return;
                }
                MinValue = splitArr[0].AsFileDouble();
                MaxValue = splitArr[1].AsFileDouble();
                StepSize = splitArr[2].AsFileDouble();

            }
        }
        public override string TextType => TypeName;

        [JsonIgnore]
        public IRelayCommand IncrementCmd { get; }

        [JsonIgnore]
        public IRelayCommand DecrementCmd { get; }

        private void IncrementImpl()
        {
            // Needs a value, a step and a maximum, otherwise nothing happens. The sum is capped at
            // the maximum: value 9.5, step 1 and max 10 give 10, not 10.5. The write goes through
            // DefaultValue and so marks the field dirty.
            if (DefaultValue.HasValue && StepSize.HasValue && MaxValue.HasValue)
            {
                double? sum = DefaultValue + StepSize;
                DefaultValue = Math.Min(sum.GetValueOrDefault(), MaxValue.GetValueOrDefault());
            }
        }

        private void DecrementImpl()
        {
            // Mirror of IncrementImpl: value 0.5, step 1 and min 0 give 0, not -0.5. A missing
            // value, step or minimum makes it do nothing.
            if (DefaultValue.HasValue && StepSize.HasValue && MinValue.HasValue)
            {
                double? dif = DefaultValue - StepSize;
                DefaultValue = Math.Max(dif.GetValueOrDefault(), MinValue.GetValueOrDefault());
            }
        }

        private bool CanIncrement()
        {
            // Enabled only while the value is strictly below the maximum, so the command turns off
            // once an increment has reached the cap.
            return _value is not null && _stepSize is not null && _maxValue is not null && _value.Value < _maxValue.Value;
        }

        private bool CanDecrement()
        {
            return _value is not null && _stepSize is not null && _minValue is not null && _minValue.Value < _value.Value;
        }

        /// <summary>
        /// Reads the same _value as DefaultValue; the setter is the bound-checked way to write it.
        /// </summary>
        public double? ValidatedValue
        {
            get => _value;
            set
            {
                if (value.HasValue)
                {
                    // The minimum is applied before the maximum, so if the bounds cross, the
                    // maximum wins. Example: with min 0 and max 10, input 15 gives 10 and input -3
                    // gives 0.
                    if (_minValue.HasValue)
                    {
                        value = Math.Max(value.Value, _minValue.Value);
                    }
                    if (_maxValue.HasValue)
                    {
                        value = Math.Min(value.Value, _maxValue.Value);
                    }
                }
                else
                {
                    // A null input is replaced by a bound: the minimum alone, the maximum alone,
                    // or the midpoint when both exist (0 and 10 give 5). With no bounds, it stays
                    // null.
                    if (_minValue.HasValue)
                    {
                        value = _minValue;
                    }
                    if (_maxValue.HasValue)
                    {
                        value = _maxValue;
                    }
                    if (_minValue.HasValue && _maxValue.HasValue)
                    {
                        value = (_minValue + _maxValue) * 0.5;
                    }
                }
                DefaultValue = value;
                // Raised even when DefaultValue saw no change. Typing 15 with max 10 while the
                // value is already 10 leaves _value as it is, yet bindings are still told to
                // re-read and show 10.
                CoreRaisePropertyChanged(nameof(ValidatedValue));
            }
        }
    }
}
