/*
 * Models a numeric field whose value is a nullable double and whose minimum, maximum and step size
 * each have a base value plus optional work-type and material overrides. Each override setter
 * keeps its own flag set (MinOverrideLevel, MaxOverrideLevel or StepSizeOverrideLevel) in step
 * with whether the override is null. The Get...Override methods, also exposed as read-only
 * properties, pick the material value, then the work-type value, then the base value. The
 * overrides are marked JsonIgnore, so Json.NET does not write them. The reset methods null the
 * overrides through their setters, which clears the matching flags.
 */
using System;
using Newtonsoft.Json;


namespace Dental.Utils.WorkTypes.Json
{
    public class NumericField : FieldBase<double?> 
    {
        private double? _minValue;
        private double? _maxValue;
        private double? _stepSize;
        private string _groupShortName;
        /// <summary>
        /// Starts as an empty string, while Reset sets it to null.
        /// </summary>
        private string _unit = String.Empty;

        private double? _workTypeMinValue;
        private double? _materialMinValue;

        private double? _workTypeMaxValue;
        private double? _materialMaxValue;

        private double? _workTypeStepSize;
        private double? _materialStepSize;

        /// <summary>
        /// Each flag set records which override levels currently hold a value for its quantity.
        /// </summary>
        private EOverrideLevel _maxOverrideLevel;
        private EOverrideLevel _minOverrideLevel;
        private EOverrideLevel _stepSizeOverrideLevel;

        public NumericField() { }
        /// <summary>
        /// The overrides go through their setters, so this field's three flag sets are rebuilt from
        /// the copied values rather than copied directly.
        /// </summary>
        public NumericField(NumericField source) : base(source)
        {
            MinValue = source.MinValue;
            MaxValue = source.MaxValue;
            StepSize = source.StepSize;
            Unit = source.Unit;
            WorkTypeMinValue = source.WorkTypeMinValue;
            MaterialMinValue = source.MaterialMinValue;
            WorkTypeMaxValue = source.WorkTypeMaxValue;
            MaterialMaxValue = source.MaterialMaxValue;
            WorkTypeStepSize = source.WorkTypeStepSize;
            MaterialStepSize = source.MaterialStepSize;
            GroupShortName = source.GroupShortName;
        }

        [JsonProperty]
        public double? MinValue
        {
            get => _minValue;
            set => Set(ref _minValue, value, nameof(MinValue));
        }

        [JsonProperty]
        public double? MaxValue
        {
            get => _maxValue;
            set => Set(ref _maxValue, value, nameof(MaxValue));
        }

        [JsonProperty]
        public double? StepSize
        {
            get => _stepSize;
            set => Set(ref _stepSize, value, nameof(StepSize));
        }

        [JsonProperty]
        public string Unit
        {
            get => _unit;
            set => Set(ref _unit, value, nameof(Unit));
        }
        [JsonProperty]
        public string GroupShortName
        {
            get => _groupShortName;
            set => Set(ref _groupShortName, value, nameof(GroupShortName));
        }


        [JsonIgnore]
        public double? WorkTypeMinValue
        {
            get => _workTypeMinValue;
            set
            {
                Set(ref _workTypeMinValue, value, nameof(WorkTypeMinValue));
                // A non-null value sets the WorkType bit and null clears it. HasFlag guards the
                // XOR because ^= on an unset bit would turn it on. Example: MinOverrideLevel holds
                // WorkType and Material, then WorkTypeMinValue = null leaves only Material.
                if (_workTypeMinValue != null)
                    MinOverrideLevel |= EOverrideLevel.WorkType;
                else if (MinOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                    MinOverrideLevel ^= EOverrideLevel.WorkType;
            }
        }
        [JsonIgnore]
        public double? MaterialMinValue
        {
            get => _materialMinValue;
            set
            {
                Set(ref _materialMinValue, value, nameof(MaterialMinValue));
                // Same bookkeeping, applied to the Material bit of MinOverrideLevel.
                if (_materialMinValue != null)
                    MinOverrideLevel |= EOverrideLevel.Material;
                else if (MinOverrideLevel.HasFlag(EOverrideLevel.Material))
                    MinOverrideLevel ^= EOverrideLevel.Material;
            }
        }
        [JsonIgnore]
        public double? WorkTypeMaxValue
        {
            get => _workTypeMaxValue;
            set
            {
                Set(ref _workTypeMaxValue, value, nameof(WorkTypeMaxValue));
                // The max and step-size setters repeat the min pattern, each on its own flag set.
                // A max override never changes MinOverrideLevel or StepSizeOverrideLevel.
                if (_workTypeMaxValue != null)
                    MaxOverrideLevel |= EOverrideLevel.WorkType;
                else if (MaxOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                    MaxOverrideLevel ^= EOverrideLevel.WorkType;
            }
        }
        [JsonIgnore]
        public double? MaterialMaxValue
        {
            get => _materialMaxValue;
            set
            {
                Set(ref _materialMaxValue, value, nameof(MaterialMaxValue));
                if (_materialMaxValue != null)
                    MaxOverrideLevel |= EOverrideLevel.Material;
                else if (MaxOverrideLevel.HasFlag(EOverrideLevel.Material))
                    MaxOverrideLevel ^= EOverrideLevel.Material;
            }
        }
        [JsonIgnore]
        public double? WorkTypeStepSize
        {
            get => _workTypeStepSize;
            set
            {
                Set(ref _workTypeStepSize, value, nameof(WorkTypeStepSize));
                if (_workTypeStepSize != null)
                    StepSizeOverrideLevel |= EOverrideLevel.WorkType;
                else if (StepSizeOverrideLevel.HasFlag(EOverrideLevel.WorkType))
                    StepSizeOverrideLevel ^= EOverrideLevel.WorkType;
            }
        }
        [JsonIgnore]
        public double? MaterialStepSize
        {
            get => _materialStepSize;
            set
            {
                Set(ref _materialStepSize, value, nameof(MaterialStepSize));
                if (_materialStepSize != null)
                    StepSizeOverrideLevel |= EOverrideLevel.Material;
                else if (StepSizeOverrideLevel.HasFlag(EOverrideLevel.Material))
                    StepSizeOverrideLevel ^= EOverrideLevel.Material;
            }
        }

      

        /// <summary>
        /// These are computed on every read with nothing cached, so they follow the current
        /// overrides.
        /// </summary>
        [JsonIgnore]
        public double? MinValueOverride { get => GetMinValueOverride(); }
        [JsonIgnore]
        public double? MaxValueOverride { get => GetMaxValueOverride(); }
        [JsonIgnore]
        public double? StepSizeOverride { get => GetStepSizeOverride(); }
        [JsonIgnore]
        public EOverrideLevel MaxOverrideLevel { get => _maxOverrideLevel; set => Set(ref _maxOverrideLevel, value, nameof(MaxOverrideLevel)); } 
        public EOverrideLevel MinOverrideLevel { get => _minOverrideLevel; set => Set(ref _minOverrideLevel, value, nameof(MinOverrideLevel)); } 
        public EOverrideLevel StepSizeOverrideLevel { get => _stepSizeOverrideLevel; set => Set(ref _stepSizeOverrideLevel, value, nameof(StepSizeOverrideLevel)); } 
        /// <summary>
        /// With a work-type value set, the field has an override when that value differs from
        /// ApplicationValue. Nullable doubles compare by value, so 2.0 equals 2.0 and a null
        /// ApplicationValue differs from any number. Otherwise the base class decides.
        /// </summary>
        public override bool HasApplicationOverrides
        { get => WorkTypeValue != null ? WorkTypeValue != ApplicationValue : base.HasApplicationOverrides; }


        /// <summary>
        /// The most specific level wins. Example: MaterialMaxValue null, WorkTypeMaxValue 10 and
        /// MaxValue 20 return 10. With MaterialMaxValue 8 the result is 8. With neither override it
        /// returns 20, or null if MaxValue is null.
        /// </summary>
        public double? GetMaxValueOverride()
        {
            if (MaterialMaxValue != null)
                return MaterialMaxValue;
            if (WorkTypeMaxValue != null)
                return WorkTypeMaxValue;
            return MaxValue;
        }

        /// <summary>
        /// Same precedence as GetMaxValueOverride, applied to the minimum.
        /// </summary>
        public double? GetMinValueOverride()
        {
            if (MaterialMinValue != null)
                return MaterialMinValue;
            if (WorkTypeMinValue != null)
                return WorkTypeMinValue;
            return MinValue;
        }
        /// <summary>
        /// Same precedence, applied to the step size.
        /// </summary>
        public double? GetStepSizeOverride()
        {
            if (MaterialStepSize != null)
                return MaterialStepSize;
            if (WorkTypeStepSize != null)
                return WorkTypeStepSize;
            return StepSize;
        }

        /// <summary>
        /// Ready to save once ShortName is non-empty. The limits and step are not checked.
        /// </summary>
        public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

        public override void ResetWorkTypeOverrides()
        {
            base.ResetWorkTypeOverrides();
            // Nulling through the setters also drops the WorkType bit from all three flag sets.
            WorkTypeMinValue = null;
            WorkTypeMaxValue = null;
            WorkTypeStepSize = null;
        }
        public override void ResetMaterialOverrides()
        {
            base.ResetMaterialOverrides();
            // Nulling through the setters also drops the Material bit from all three flag sets.
            MaterialMinValue = null;
            MaterialMaxValue = null;
            MaterialStepSize = null;
        }
        public override void CopyTo(ConfigObject<double?> destination)
        {
            // The base class copies its own state first. The numeric settings are copied only when
            // the destination is a NumericField.
            base.CopyTo(destination);

            if(destination is NumericField numericField)
            {
                numericField.MinValue = MinValue;
                numericField.MaxValue = MaxValue;
                numericField.StepSize = StepSize;
                numericField.Unit = Unit;
                // The overrides go through the setters, so the destination's flag sets end up
                // matching the copied values.
                numericField.WorkTypeMinValue = WorkTypeMinValue;
                numericField.MaterialMinValue = MaterialMinValue;
                numericField.WorkTypeMaxValue = WorkTypeMaxValue;
                numericField.MaterialMaxValue = MaterialMaxValue;
                numericField.WorkTypeStepSize = WorkTypeStepSize;
                numericField.MaterialStepSize = MaterialStepSize;
                numericField.GroupShortName = GroupShortName;
            }
        }
        public override void Reset()
        {
            // Runs after base.Reset. Nulling each override through its setter also clears every
            // bit these setters manage, and the value and its two overrides are nulled as well.
            base.Reset();
            MinValue = null;
            MaxValue = null;
            StepSize = null;
            Unit = null;
            WorkTypeMinValue = null;
            MaterialMinValue = null;
            WorkTypeMaxValue = null;
            MaterialMaxValue = null;
            WorkTypeStepSize = null;
            MaterialStepSize = null;
            Value = null;
            WorkTypeValue = null;
            MaterialValue = null;
            GroupShortName = string.Empty;
        }

    }
}
