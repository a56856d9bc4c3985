/*
 * Read-only view over a global ComplexField that returns each value from the definition, tagged
 * EOverrideType.Global inside a FieldModelValue. The definition itself is kept private, so callers
 * see only these derived values and the choice groups.
 */
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.Xml
{
    /// <summary>
    /// This class exposes the GlobalParameter values of a ComplexField.
    /// </summary>
    public class ComplexOverrideModelBase
    {
        private ComplexField _globalParameter = null;
        private ComplexField GlobalParameter
        {
            get
            {
                // A missing definition is replaced on first read with an empty ComplexField, so
                // every getter works after the parameterless constructor. ShortName and
                // DefaultValue then read as empty strings and ChoiceGroups as null.
                if (_globalParameter == null)
                {
                    _globalParameter = new ComplexField();
                }
                return _globalParameter;
            }
            set
            {
                _globalParameter = value;
            }
        }

        public string Description
        {
            get { return (this.GlobalParameter as ComplexField).Description; }
        }

        /// <summary>
        /// Virtual so a derived model can substitute a work-type value, as
        /// BooleanOverrideModelWorkType does for Boolean fields.
        /// </summary>
        public virtual FieldModelValue<string> DefaultValue
        {
            get
            {
                return new FieldModelValue<string>((this.GlobalParameter as ComplexField).DefaultValue,
                                                    EOverrideType.Global);
            }
        }

        public IEnumerable<ChoiceGroup> ChoiceGroups
        {
            get
            {
                // Hands back the definition's own list typed as IEnumerable, not a copy, so later
                // changes to the ComplexField show through.
                return (this.GlobalParameter as ComplexField).ChoiceGroups;
            }
        }

        public virtual FieldModelValue<bool> HiddenFromUser
        {
            get
            {
                return new FieldModelValue<bool>((this.GlobalParameter as ComplexField).HiddenFromUser,
                                                    EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<bool> AdvancedParameter
        {
            get
            {
                return new FieldModelValue<bool>((this.GlobalParameter as ComplexField).AdvancedParameter,
                                                    EOverrideType.Global);
            }
        }

        public string ShortName
        {
            get { return (this.GlobalParameter as ComplexField).ShortName; }
        }

        public ComplexOverrideModelBase() { }

        public ComplexOverrideModelBase(ComplexField globalParameter)
        {
            this.GlobalParameter = globalParameter;
        }
    }
}
