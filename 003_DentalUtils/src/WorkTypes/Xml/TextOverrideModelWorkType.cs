/*
 * Models a text field's default value as seen by one work type. It prefers the work type's own
 * override value and falls back to the global text field's default otherwise. Edits made through
 * either form of default value are routed back into the work type override.
 */
using System;
using System.Linq;
using System.Text;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TextOverrideModelWorkType : TextOverrideModelBase
    {
        #region Constructor

        public TextOverrideModelWorkType()
            : base()
        {
        }

        public TextOverrideModelWorkType(TextFieldOverride workTypeOverride)
        {
            this.WorkTypeOverrides = workTypeOverride;
        }

        public TextOverrideModelWorkType(TextFieldOverride workTypeOverride, TextField globalParameter, int filterValue)
            : base(globalParameter)
        {
            this.WorkTypeOverrides = workTypeOverride;
            // A filter value below 2 lets override values show. For example, 0 or 1 gives true,
            // while 2 hides the override and forces the global default.
            this.DisplayValues = filterValue < 2;
        }

        #endregion Constructor

        #region Properties

        private TextFieldOverride _workTypeOverrides = null;
        public TextFieldOverride WorkTypeOverrides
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

        public bool Mandatory
        {
            get
            {
                return GlobalParameter.Mandatory;
            }
        }


        #endregion Properties

        #region IsItemEnabled support

        private bool DisplayValues { get; set; } = true;

        #endregion IsItemEnabled support

        #region Default Values
        public override FieldModelValue<string> DefaultValue
        {
            get
            {
                // A null or empty override is treated as absent. The fallback takes the base
                // default but replaces its callback, so editing it sets the work type override
                // instead of the global value.
                if (String.IsNullOrEmpty(WorkTypeOverrides.Value) || !this.DisplayValues)
                {
                    FieldModelValue<string> v = base.DefaultValue;
                    v.Callback = SetDefaultValue;
                    return v;
                }
                else
                {
                    return new FieldModelValue<string>(WorkTypeOverrides.Value, EOverrideType.WorkType, SetDefaultValue);
                }
            }
        }
        protected void SetDefaultValue(string value)
        {
            this.WorkTypeOverrides.Value = value;
        }
        #endregion

        #region ToString

        public override string ToString()
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            output.Append("Name: " + this.Description);
            // DefaultValue is evaluated twice here, and each read builds a new value object.
            output.Append("\t" + this.DefaultValue?.ToString() + " (" + this.DefaultValue.OverrideType.ToString() + ")" + "\t");
            output.AppendLine();
            return output.ToString();
        }

        #endregion ToString
    }
}
