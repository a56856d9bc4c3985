/*
 * Wraps a global BooleanField for display and hands each value out inside a FieldModelValue tagged
 * with where it came from. The base class reads every value from the global definition and tags it
 * Global. BooleanOverrideModelWorkType layers a BooleanFieldOverride on top, so DefaultValue
 * yields the work-type value when one is present and displayable, and otherwise the global
 * default. On both of its paths it attaches a callback that writes edits into the override rather
 * than into the global field.
 */
using System;
using System.Linq;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// This class exposes the GlobalParameter values of a BooleanField.
    /// </summary>
    public class BooleanOverrideModelBase
    {
        private BooleanField _globalParameter = null;
        public BooleanField GlobalParameter
        {
            get
            {
                // Lazily creates an empty BooleanField, so a model built without a definition, or
                // with null, still answers every getter.
                if (_globalParameter == null)
                {
                    _globalParameter = new BooleanField();
                }
                return _globalParameter;
            }
            private set
            {
                _globalParameter = value;
            }
        }

        public string Description
        {
            get { return (this.GlobalParameter as BooleanField).Description; }
        }

        public virtual FieldModelValue<bool?> DefaultValue
        {
            get
            {
                return new FieldModelValue<bool?>((this.GlobalParameter as BooleanField).DefaultValue, EOverrideType.Global);
            }
        }

        /// <summary>
        /// Reads the virtual DefaultValue, so in BooleanOverrideModelWorkType this is also true
        /// when a displayed override supplies the value.
        /// </summary>
        public bool HasDefaultValue { get { return DefaultValue.Value != null; } }

        public virtual FieldModelValue<bool> HiddenFromUser
        {
            get
            {
                return new FieldModelValue<bool>((this.GlobalParameter as BooleanField).HiddenFromUser, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<bool> AdvancedParameter
        {
            get
            {
                return new FieldModelValue<bool>((this.GlobalParameter as BooleanField).AdvancedParameter, EOverrideType.Global);
            }
        }

        public string ShortName
        {
            get { return (this.GlobalParameter as BooleanField).ShortName; }
        }

        public Guid Id { get { return GlobalParameter.Id; } }
        public BooleanOverrideModelBase() { }

        public BooleanOverrideModelBase(BooleanField globalParameter)
        {
            this.GlobalParameter = globalParameter;
        }
    }

    public class BooleanOverrideModelWorkType : BooleanOverrideModelBase
    {
        private BooleanFieldOverride _workTypeOverrides = null;
        public BooleanFieldOverride WorkTypeOverrides
        {
            get { return _workTypeOverrides; }
            set { _workTypeOverrides = value; }
        }

        public override FieldModelValue<bool?> DefaultValue
        {
            get
            {
                // WorkTypeOverrides must be set before this getter runs, because the condition
                // dereferences it. Example: an override of true with filterValue 1 returns true
                // tagged WorkType; with filterValue 2, or a null override value, the global
                // default is returned instead.
                if (WorkTypeOverrides.Value != null && DisplayValues)
                {
                    // The workTypeOverride and display resource have values, therefore we need to show this to the user.
                    return new FieldModelValue<bool?>((bool)WorkTypeOverrides.Value, EOverrideType.WorkType, this.SetDefaultValue);
                }
                else
                {
                    // we have a default value, but not a value for workType override, therfore we need to use the default
                    var tempVal = base.DefaultValue;
                    // The callback still targets the override, so editing a value that came from
                    // the global default creates a work-type value rather than changing the global
                    // field.
                    tempVal.Callback = SetDefaultValue;
                    return tempVal;
                }
            }
        }

        /// <summary>
        /// Writing through the override's Value setter also marks that override dirty.
        /// </summary>
        protected void SetDefaultValue( bool? value ) { this.WorkTypeOverrides.Value = value; }

        public bool Mandatory
        {
            get { return GlobalParameter.Mandatory; }
        }

        private bool DisplayValues { get; set; } = true;

        public BooleanOverrideModelWorkType() { }

        public BooleanOverrideModelWorkType(BooleanFieldOverride workTypeOverride)
        {
            this.WorkTypeOverrides = workTypeOverride;
        }

        public BooleanOverrideModelWorkType(BooleanFieldOverride workTypeOverride, BooleanField globalParameter, int filterValue) : base(globalParameter)
        {
            this.WorkTypeOverrides = workTypeOverride;

            // A filterValue of 0 or 1, or any negative value, shows the override, while 2 and
            // above hide it. The other constructors keep the default of true.
            DisplayValues = filterValue < 2;
        }

        public override string ToString()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append("Name: " + Description);
            // DefaultValue is evaluated twice here, which builds two FieldModelValue instances.
            buffer.Append("\t" + DefaultValue + " (" + DefaultValue.OverrideType + ")" + "\t");
            buffer.AppendLine();

            return buffer.ToString();
        }
    }
}
