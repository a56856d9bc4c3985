/*
 * Defines a configuration field that holds a nullable boolean plus a group short name. The copy
 * constructor and CopyTo carry that extra name alongside the base field data, and Reset clears it.
 */
using System;
using Dental.Utils.MVVM;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json
{
    public class BooleanField : FieldBase<bool?>
    {
        #region Private Members

        private string _groupShortName;

        #endregion

        public BooleanField()
        {
        }

        public BooleanField(BooleanField source)
            : base(source)
        {
            GroupShortName = source.GroupShortName;
        }

        #region Properties

        [JsonProperty]
        public string GroupShortName
        {
            get => _groupShortName;
            set => this.Set(ref _groupShortName, value);
        }

        /// <summary>
        /// A field can be saved only once it has a non-empty ShortName.
        /// </summary>
        public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

        public override bool HasApplicationOverrides
        {
            get
            {
                // When a work-type value is present, an override exists exactly when that value
                // differs from the application value under nullable equality. For example, true
                // against null counts as an override; without a work-type value the base rule
                // decides.
                if (WorkTypeValue != null)
                {
                    return !(WorkTypeValue == ApplicationValue);
                }
                else
                {
                    return base.HasApplicationOverrides;
                }
            }
        }

        #endregion

        #region Methods

        public override void CopyTo(ConfigObject<bool?> destination)
        {
            base.CopyTo(destination);
            (destination as BooleanField).GroupShortName = GroupShortName;
        }

        public override void Reset()
        {
            base.Reset();
            GroupShortName = string.Empty;
        }

        #endregion
    }
}
