/*
 * Presents a global NumericField as FieldModelValue results tagged EOverrideType.Global, forming
 * the bottom layer that NumericOverrideModelWorkType and NumericOverrideModelMaterial build on.
 * Each value property is virtual and creates a new FieldModelValue on every read, so callers
 * receive a snapshot of the current global value rather than a live link. GlobalParameter is
 * created on demand, so a model built with the parameterless constructor still reads zero bounds
 * and a null default instead of failing on null.
 */
using System;

namespace Dental.Utils.WorkTypes.Xml
{
    public class NumericOverrideModelBase
    {
        private NumericField? _globalParameter;

        /// <summary>
        /// Creates an empty NumericField on first read. Assigning null through the protected setter
        /// only leads to a new empty field on the next read, so readers never see null.
        /// </summary>
        public NumericField GlobalParameter
        {
            get
            {
                if (_globalParameter == null)
                {
                    _globalParameter = new NumericField();
                }
                return _globalParameter;
            }
            protected set { _globalParameter = value; }
        }

        public WorkTypeMaterial? WorkTypeMaterial { get; set; }

        public virtual FieldModelValue<double?> DefaultValue
        {
            get
            {
                return new FieldModelValue<double?>(GlobalParameter.DefaultValue, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<double?> MaxValue
        {
            get
            {
                return new FieldModelValue<double?>(GlobalParameter.MaxValue, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<double?> MinValue
        {
            get
            {
                return new FieldModelValue<double?>(GlobalParameter.MinValue, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<double?> StepSize
        {
            get
            {
                return new FieldModelValue<double?>(GlobalParameter.StepSize, EOverrideType.Global);
            }
        }

        /// <summary>
        /// NumericOverrideModelWorkType and NumericOverrideModelMaterial do not override
        /// HiddenFromUser or AdvancedParameter, so through those models these two always report the
        /// global flag, widened to bool?.
        /// </summary>
        public virtual FieldModelValue<bool?> HiddenFromUser
        {
            get
            {
                return new FieldModelValue<bool?>(GlobalParameter.HiddenFromUser, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<bool?> AdvancedParameter
        {
            get
            {
                return new FieldModelValue<bool?>(GlobalParameter.AdvancedParameter, EOverrideType.Global);
            }
        }

        public string ShortName => GlobalParameter.ShortName;
        public string DisplayName => GlobalParameter.Description;
        public Guid Id => GlobalParameter.Id;

        public NumericOverrideModelBase()
        {
        }

        public NumericOverrideModelBase(NumericField globalParameter)
        {
            GlobalParameter = globalParameter;
        }
    }
}
