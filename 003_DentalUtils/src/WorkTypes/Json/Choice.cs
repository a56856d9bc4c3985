/*
 * A string-valued configuration choice that may belong to a DentalMaterialProperty parent. It
 * carries an optional material restriction name held in a UI property, plus a derived flag telling
 * whether that name is set. When Parent is assigned, activating the choice makes it the parent's
 * default value and asks every choice of that parent to refresh IsSelected.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class Choice : ConfigObject<string>
    {
        public Choice()
        {
            ActivateCmd = new RelayCommand<bool>(RCCA("ActivateCmd", false, false, false, false), null, ActivateImpl);
            MaterialRestrictionNameProperty = new UIPropertyC<string>(UID("MaterialRestrictionNameProperty"), new UIPropertyCA<string>(null, null, null, null), false);
            // The flag is recomputed from MaterialRestrictionNameProperty and is true whenever the
            // name is non-null, so an empty string still counts as set.
            IsMaterialRestrictionNameSet = new UIPropertyS<bool>(UID("IsMaterialRestrictionNameSet"), UIAutoCompute.Get<bool, string>(MaterialRestrictionNameProperty, a => a != null));
        }

        [JsonIgnore]
        public UIPropertyC<string> MaterialRestrictionNameProperty { get; }

        /// <summary>
        /// A null restriction name is left out of the JSON, and only this plain string is
        /// serialized, not the wrapped property object.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MaterialRestrictionName
        {
            get => MaterialRestrictionNameProperty.Value;
            set => MaterialRestrictionNameProperty.Set(value);
        }

        [JsonIgnore]
        public UIPropertyS<bool> IsMaterialRestrictionNameSet { get; }

        public Choice(Choice source)
            : base(source)
        {
            // Recreates the property when needed, because this copy constructor does not chain to
            // the parameterless one. IsMaterialRestrictionNameSet and ActivateCmd are created here
            // for the same reason.
            if (MaterialRestrictionNameProperty == null)
            {
                MaterialRestrictionNameProperty = new UIPropertyC<string>(UID("MaterialRestrictionNameProperty"), new UIPropertyCA<string>(null, null, null, null), false);
            }

            ActivateCmd = new RelayCommand<bool>(RCCA("ActivateCmd", false, false, false, false), null, ActivateImpl);
            IsMaterialRestrictionNameSet = new UIPropertyS<bool>(UID("IsMaterialRestrictionNameSet"), UIAutoCompute.Get<bool, string>(MaterialRestrictionNameProperty, a => a != null));

            // With a null source the newly built objects remain and no restriction name is copied.
            if (source != null)
            {
                MaterialRestrictionName = source.MaterialRestrictionName;
            }
        }

        [JsonIgnore]
        public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

        public override string ToString()
        {
            return DisplayNameMUL;
        }

        public override void CopyTo(ConfigObject<string> destination)
        {
            base.CopyTo(destination);
            // A destination that is not a Choice receives only the base data.
            if (destination is Choice choice)
            {
                choice.MaterialRestrictionNameProperty.Set(MaterialRestrictionNameProperty.Value);
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Setting null also turns IsMaterialRestrictionNameSet false.
            MaterialRestrictionNameProperty.Set(null);
        }

        #region Legacy

        [JsonIgnore]
        public DentalMaterialProperty Parent { get; set; }

        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                var parent = Parent;
                if (parent == null)
                {
                    return false;
                }

                // Compares values with object.Equals, so a different Choice instance whose Value
                // equals the parent's default also reads as selected.
                return Equals(Value, parent.DefaultValueObject.Value);
            }
        }

        [JsonIgnore]
        public IRelayCommand ActivateCmd { get; }

        public void ActivateImpl(bool value)
        {
            // Deactivation requests and choices without a parent are ignored.
            if (value == false)
            {
                return;
            }

            var parent = Parent;
            if (parent == null)
            {
                return;
            }

            parent.DefaultValueObject = this;
            // Every choice of the parent refreshes IsSelected, so the previously selected one
            // shows as unselected and this one as selected.
            foreach (var choice in parent.AllChoices)
            {
                choice.CoreRaisePropertyChanged(nameof(IsSelected));
            }
        }

        #endregion
    }
}
