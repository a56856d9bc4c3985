/*
 * Presents a global TextField as FieldModelValue results tagged EOverrideType.Global, in the same
 * way NumericOverrideModelBase does for numeric parameters. Values are wrapped anew on each read,
 * while ChoiceGroups passes through the global field's own list, so changes made through it affect
 * that TextField. GlobalParameter is created on demand and, unlike in the numeric model, has a
 * public setter.
 */
using System;
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.Xml
{
    public class TextOverrideModelBase
    {
        private TextField? _globalParameter;

        /// <summary>
        /// Assigning null only leads to a new empty TextField on the next read, so readers never
        /// see null.
        /// </summary>
        public TextField GlobalParameter
        {
            get
            {
                if (_globalParameter == null)
                {
                    _globalParameter = new TextField();
                }
                return _globalParameter;
            }
            set { _globalParameter = value; }
        }

        public string Description => GlobalParameter.Description;

        public virtual FieldModelValue<string> DefaultValue
        {
            get
            {
                return new FieldModelValue<string>(GlobalParameter.DefaultValue, EOverrideType.Global);
            }
        }

        public IEnumerable<ChoiceGroup> ChoiceGroups => GlobalParameter.ChoiceGroups;

        public virtual FieldModelValue<bool> HiddenFromUser
        {
            get
            {
                return new FieldModelValue<bool>(GlobalParameter.HiddenFromUser, EOverrideType.Global);
            }
        }

        public virtual FieldModelValue<bool> AdvancedParameter
        {
            get
            {
                return new FieldModelValue<bool>(GlobalParameter.AdvancedParameter, EOverrideType.Global);
            }
        }

        public string ShortName => GlobalParameter.ShortName;

        public Guid Id => GlobalParameter.Id;

        public TextOverrideModelBase()
        {
        }

        public TextOverrideModelBase(TextField globalParameter)
        {
            GlobalParameter = globalParameter;
        }
    }
}
