/*
 * Adds a material-level override on top of the work-type layer, giving a three-tier lookup for
 * Value, MinValue, MaxValue and StepSize: material override first, then work-type override, then
 * the global value. When the material member is null or DisplayValues is off, each getter falls
 * back to the base result. In every case it attaches this class's set and can-set callbacks, so
 * edits made through the returned FieldModelValue reach this model. DisplayValues is set from
 * filterValue only by the four-argument constructor, and it also decides whether sets and Clear
 * act on the material override or pass down to the work-type layer. This private flag is separate
 * from the one in NumericOverrideModelWorkType.
 */
using System.Linq;
using System.Text;

namespace Dental.Utils.WorkTypes.Xml
{
    public class NumericOverrideModelMaterial : NumericOverrideModelWorkType
    {
        private NumericFieldOverride? _materialParameter;
        /// <summary>
        /// Created empty on first read, so the getters see all-null members and fall back rather
        /// than throwing.
        /// </summary>
        protected NumericFieldOverride NumericOverride
        {
            get
            {
                if (_materialParameter == null)
                {
                    _materialParameter = new NumericFieldOverride();
                }
                return _materialParameter;
            }
            set { _materialParameter = value; }
        }

        public override FieldModelValue<double?> DefaultValue
        {
            get
            {
                // Example: with the material Value null, a work-type Value of 2.5 and a global
                // default of 1, the base returns 2.5 tagged WorkType. With a material Value of 3
                // and DisplayValues on, the result is 3 tagged Material.
                if (NumericOverride.Value == null || !DisplayValues)
                {
                    var baseField = base.DefaultValue;
                    // The fallback result is re-pointed at this class's callbacks, so an edit made
                    // on it goes to the material override while DisplayValues is on.
                    baseField.Callback = SetDefaultValue;
                    baseField.CanSetCallback = CanSetDefaultValue;
                    return baseField;
                }

                return new FieldModelValue<double?>(NumericOverride.Value, EOverrideType.Material, SetDefaultValue, CanSetDefaultValue);
            }
        }

        /// <summary>
        /// A set is allowed only when the new value differs from both the global default and the
        /// raw work-type Value. Example: with global 1 and work type 2.5, setting 1 or 2.5 is
        /// refused and 3 is accepted. The work-type value is read directly, whatever either
        /// DisplayValues flag says.
        /// </summary>
        protected override bool CanSetDefaultValue(double? value)
        {
            return (GlobalParameter.DefaultValue != value) && (WorkTypeOverrides.Value != value);
        }

        protected override void SetDefaultValue(double? value)
        {
            // With DisplayValues off, the write goes to
            // NumericOverrideModelWorkType.SetDefaultValue, which writes only if its own flag is
            // on.
            if (DisplayValues)
            {
                EnsureMaterialOverride().Value = value;
            }
            else
            {
                base.SetDefaultValue(value);
            }
        }

        public override FieldModelValue<double?> MaxValue
        {
            get
            {
                if (NumericOverride.MaxValue == null || !DisplayValues)
                {
                    var baseField = base.MaxValue;
                    baseField.Callback = SetMaxValue;
                    baseField.CanSetCallback = CanSetMaxValue;
                    return baseField;
                }

                return new FieldModelValue<double?>(NumericOverride.MaxValue, EOverrideType.Material, SetMaxValue, CanSetMaxValue);
            }
        }

        protected override bool CanSetMaxValue(double? value)
        {
            return (GlobalParameter.MaxValue != value) && (WorkTypeOverrides.MaxValue != value);
        }

        protected override void SetMaxValue(double? value)
        {
            if (DisplayValues)
            {
                EnsureMaterialOverride().MaxValue = value;
            }
            else
            {
                base.SetMaxValue(value);
            }
        }

        public override FieldModelValue<double?> MinValue
        {
            get
            {
                if (NumericOverride.MinValue == null || !DisplayValues)
                {
                    var baseField = base.MinValue;
                    baseField.Callback = SetMinValue;
                    baseField.CanSetCallback = CanSetMinValue;
                    return baseField;
                }

                return new FieldModelValue<double?>(NumericOverride.MinValue, EOverrideType.Material, SetMinValue, CanSetMinValue);
            }
        }

        protected override bool CanSetMinValue(double? value)
        {
            return (GlobalParameter.MinValue != value) && (WorkTypeOverrides.MinValue != value);
        }

        protected override void SetMinValue(double? value)
        {
            if (DisplayValues)
            {
                EnsureMaterialOverride().MinValue = value;
            }
            else
            {
                base.SetMinValue(value);
            }
        }

        public override FieldModelValue<double?> StepSize
        {
            get
            {
                if (NumericOverride.StepSize == null || !DisplayValues)
                {
                    var baseField = base.StepSize;
                    baseField.Callback = SetStepSize;
                    baseField.CanSetCallback = CanSetStepSize;
                    return baseField;
                }

                return new FieldModelValue<double?>(NumericOverride.StepSize, EOverrideType.Material, SetStepSize, CanSetStepSize);
            }
        }

        protected override bool CanSetStepSize(double? value)
        {
            return (GlobalParameter.StepSize != value) && (WorkTypeOverrides.StepSize != value);
        }

        protected override void SetStepSize(double? value)
        {
            if (DisplayValues)
            {
                EnsureMaterialOverride().StepSize = value;
            }
            else
            {
                base.SetStepSize(value);
            }
        }

        private NumericFieldOverride EnsureMaterialOverride()
        {
            return NumericOverride;
        }

        /// <summary>
        /// With DisplayValues on, nulls the four material members so reads fall back to the
        /// work-type layer. With it off, clears the work-type override instead and leaves the
        /// material values in place.
        /// </summary>
        public override void Clear()
        {
            if (DisplayValues)
            {
                NumericOverride.Value = null;
                NumericOverride.MinValue = null;
                NumericOverride.MaxValue = null;
                NumericOverride.StepSize = null;
            }
            else
            {
                base.Clear();
            }
        }

        public string Unit => GlobalParameter.Unit;
        /// <summary>
        /// Starts as true, so models built by the parameterless, one-argument and two-argument
        /// constructors show material overrides.
        /// </summary>
        private bool DisplayValues { get; set; } = true;

        public NumericOverrideModelMaterial() { }

        /// <summary>
        /// Only the material layer is supplied; the work-type and global layers stay as empty
        /// objects created on demand.
        /// </summary>
        public NumericOverrideModelMaterial(NumericFieldOverride materialParameter)
        {
            this.NumericOverride = materialParameter;
        }
        /// <summary>
        /// Calling base(workTypeOverride) leaves the base class's DisplayValues at true.
        /// </summary>
        public NumericOverrideModelMaterial(NumericFieldOverride workTypeOverride, NumericFieldOverride materialOverride)
            : base(workTypeOverride)
        {
            NumericOverride = materialOverride;
        }

        public NumericOverrideModelMaterial(NumericField globalParameter, NumericFieldOverride workTypeOverride, NumericFieldOverride materialOverride, int filterValue)
            : base(workTypeOverride, globalParameter, filterValue)
        {
            NumericOverride = materialOverride;
            // A filterValue of 0 or less shows the material layer. A value of 1 hides the material
            // layer while the base (filterValue < 2) still shows the work-type layer. A value of 2
            // or more hides both, so only global values are reported.
            DisplayValues = filterValue < 1;
        }

        /// <summary>
        /// Writes the name, then each value with its OverrideType, separated by tabs. Each value
        /// getter runs twice here, building two FieldModelValue objects per value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Name: " + this.DisplayName);
            stringBuilder.Append("\t" + this.DefaultValue?.ToString() + " (" + this.DefaultValue.OverrideType.ToString() + ")" +
                "\t" + this.MinValue?.ToString() + " (" + this.MinValue.OverrideType.ToString() + ")" +
                "\t" + this.MaxValue?.ToString() + " ( " + this.MaxValue.OverrideType.ToString() + ")" +
                "\t" + this.StepSize?.ToString() + " (" + this.StepSize.OverrideType.ToString() + ")");
            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }
    }
}
