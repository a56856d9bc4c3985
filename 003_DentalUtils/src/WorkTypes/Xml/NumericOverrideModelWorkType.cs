/*
 * Adds a work-type override layer over the global NumericField for Value, MinValue, MaxValue and
 * StepSize. Each getter returns the override tagged EOverrideType.WorkType when it is non-null and
 * DisplayValues is on; otherwise it returns the global value from NumericOverrideModelBase. The
 * protected virtual CanSet and Set methods are the hooks that NumericOverrideModelMaterial
 * overrides and falls back to. DisplayValues is private and set only by the three-argument
 * constructor from filterValue; it gates reads and writes here but not Clear.
 */
namespace Dental.Utils.WorkTypes.Xml
{
    public class NumericOverrideModelWorkType : NumericOverrideModelBase
    {
        private NumericFieldOverride? _workTypeParameter;

        /// <summary>
        /// Created empty on first read, so null members mean "use the global value".
        /// </summary>
        protected NumericFieldOverride WorkTypeOverrides
        {
            get
            {
                if (_workTypeParameter == null)
                {
                    _workTypeParameter = new NumericFieldOverride();
                }
                return _workTypeParameter;
            }
            set { _workTypeParameter = value; }
        }

        public override FieldModelValue<double?> DefaultValue
        {
            get
            {
                // Example: an override Value of null yields the global default. A stored 4 with
                // DisplayValues on yields 4 tagged WorkType. A filterValue of 2 yields the global
                // default even though 4 is stored.
                if (WorkTypeOverrides.Value == null || !DisplayValues)
                {
                    return base.DefaultValue;
                }

                return new FieldModelValue<double?>(WorkTypeOverrides.Value, EOverrideType.WorkType, CanSetDefaultValue, false);
            }
        }

        /// <summary>
        /// True only when the candidate differs from the global default; with a global default of
        /// 1, setting 1 returns false.
        /// </summary>
        protected virtual bool CanSetDefaultValue(double? value)
        {
            return GlobalParameter.DefaultValue != value;
        }

        /// <summary>
        /// With DisplayValues off, the write is dropped silently and the override stays as it was.
        /// </summary>
        protected virtual void SetDefaultValue(double? value)
        {
            if (DisplayValues)
            {
                WorkTypeOverrides.Value = value;
            }
        }

        public override FieldModelValue<double?> MaxValue
        {
            get
            {
                if (WorkTypeOverrides.MaxValue == null || !DisplayValues)
                {
                    return base.MaxValue;
                }

                return new FieldModelValue<double?>(WorkTypeOverrides.MaxValue, EOverrideType.WorkType, CanSetMaxValue, false);
            }
        }

        protected virtual bool CanSetMaxValue(double? value)
        {
            return GlobalParameter.MaxValue != value;
        }

        protected virtual void SetMaxValue(double? value)
        {
            if (DisplayValues)
            {
                WorkTypeOverrides.MaxValue = value;
            }
        }

        public override FieldModelValue<double?> MinValue
        {
            get
            {
                if (WorkTypeOverrides.MinValue == null || !DisplayValues)
                {
                    return base.MinValue;
                }

                return new FieldModelValue<double?>(WorkTypeOverrides.MinValue, EOverrideType.WorkType, CanSetMinValue, false);
            }
        }

        protected virtual bool CanSetMinValue(double? value) => GlobalParameter.MinValue != value;

        protected virtual void SetMinValue(double? value)
        {
            if (DisplayValues)
            {
                WorkTypeOverrides.MinValue = value;
            }
        }

        public override FieldModelValue<double?> StepSize
        {
            get
            {
                if (WorkTypeOverrides.StepSize == null || !DisplayValues)
                {
                    return base.StepSize;
                }

                return new FieldModelValue<double?>(WorkTypeOverrides.StepSize, EOverrideType.WorkType, CanSetStepSize, false);
            }
        }

        protected virtual bool CanSetStepSize(double? value)
        {
            return GlobalParameter.StepSize != value;
        }

        protected virtual void SetStepSize(double? value)
        {
            if (DisplayValues)
            {
                WorkTypeOverrides.StepSize = value;
            }
        }

        /// <summary>
        /// Nulls all four override members regardless of DisplayValues, so every read afterwards
        /// falls back to the global value.
        /// </summary>
        public virtual void Clear()
        {
            WorkTypeOverrides.Value = null;
            WorkTypeOverrides.MinValue = null;
            WorkTypeOverrides.MaxValue = null;
            WorkTypeOverrides.StepSize = null;
        }

        /// <summary>
        /// Starts as true, so the parameterless and one-argument constructors show overrides.
        /// </summary>
        private bool DisplayValues { get; set; } = true;

        public NumericOverrideModelWorkType() { }

        public NumericOverrideModelWorkType(NumericFieldOverride workTypeOverride)
        {
            WorkTypeOverrides = workTypeOverride;
        }

        public NumericOverrideModelWorkType(NumericFieldOverride workTypeOverride, NumericField globalParameter, int filterValue)
            : base(globalParameter)
        {
            WorkTypeOverrides = workTypeOverride;
            // A filterValue of 0 or 1 shows the overrides; 2 or more hides them.
            DisplayValues = filterValue < 2;
        }
    }
}
