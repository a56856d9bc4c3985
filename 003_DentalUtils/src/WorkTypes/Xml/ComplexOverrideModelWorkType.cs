/*
 * Wraps a work-type-level ComplexFieldOverride around the base complex override model and decides
 * which default value callers see. When the override holds a non-empty value and display is
 * enabled, DefaultValue reports that value tagged EOverrideType.WorkType; otherwise it returns the
 * base default. In both cases the returned value carries SetDefaultValue as its callback, so an
 * edit made through it is written into WorkTypeOverrides.Value. WorkTypeOverrides must be set
 * before DefaultValue is read, because the getter dereferences it first.
 */
using System.Text;

namespace Dental.Utils.WorkTypes.Xml
{
    public class ComplexOverrideModelWorkType : ComplexOverrideModelBase
    {
        private ComplexFieldOverride _workTypeOverrides;

        /// <summary>
        /// WorkType lablevel
        /// </summary>
        public ComplexFieldOverride WorkTypeOverrides
        {
            get
            {
                return _workTypeOverrides;
            }
            set
            {
                _workTypeOverrides = value;
            }
        }

        public override FieldModelValue<string> DefaultValue
        {
            get
            {
                if (string.IsNullOrEmpty(WorkTypeOverrides.Value) || !DisplayValues)
                {
                    var baseValue = base.DefaultValue;

                    baseValue.Callback = SetDefaultValue;

                    return baseValue;
                }
                else
                {
                    return new FieldModelValue<string>(WorkTypeOverrides.Value, EOverrideType.WorkType, SetDefaultValue);
                }
            }
        }
        protected void SetDefaultValue(string value)
        {
            WorkTypeOverrides.Value = value;
        }

        private bool DisplayValues { get; set; } = true;

        public ComplexOverrideModelWorkType() : base() { }

        public ComplexOverrideModelWorkType(ComplexFieldOverride workTypeOverride) : base()
        {
            WorkTypeOverrides = workTypeOverride;
        }
        public ComplexOverrideModelWorkType(ComplexFieldOverride workTypeOverride, ComplexField globalParameter, int filterValue) : base(globalParameter)
        {
            WorkTypeOverrides = workTypeOverride;
            // filterValue 0 or 1 shows the work-type override; 2 or more hides it, so DefaultValue
            // returns the base value.
            DisplayValues = filterValue < 2;
        }
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Name: " + Description);
            stringBuilder.Append("\t" + DefaultValue?.ToString() + " (" + DefaultValue.OverrideType.ToString() + ")" + "\t");
            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }
    }
}
