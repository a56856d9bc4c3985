using System.ComponentModel;

namespace Dental.Utils.Core
{
    /// <summary>
    /// NaN marks an unset value for DefaultValue, MinValue, MaxValue and StepSize. The Has*
    /// properties test for it.
    /// </summary>
    public class NumericParameter
    {
        #region Fields
        private float _defaultValue;
        #endregion

        #region Constructors
        public NumericParameter()
        {
            IsWorkParam = false;
            TargetObject = string.Empty;
            DefaultValue = float.NaN;
            MinValue = float.NaN;
            MaxValue = float.NaN;
            StepSize = float.NaN;
        }
        #endregion

        #region Properties
        public string ShortName { get; set; }

        [DefaultValue(false)]
        public bool IsWorkParam { get; set; }

        public string TargetObject { get; set; }

        /// <summary>
        /// Clamping happens only at set time, against the bounds that exist then. Set MinValue and
        /// MaxValue before DefaultValue. Example: with min 1 and max 3, setting 5 stores 3. If the
        /// bounds change later, the stored value is not re-clamped.
        /// </summary>
        public float DefaultValue
        {
            get => _defaultValue;
            set
            {
                // A NaN value stays NaN, because Math.Max and Math.Min return NaN when either
                // argument is NaN. An unset default therefore survives clamping.
                _defaultValue = value;
                if (HasMinValue)
                    _defaultValue = Math.Max(_defaultValue, MinValue);
                if (HasMaxValue)
                    _defaultValue = Math.Min(_defaultValue, MaxValue);
            }
        }

        /// <summary>
        /// Der kleinste Wert, den dieser Parameter annehmen darf
        /// </summary>
        public float MinValue { get; set; }

        /// <summary>
        /// Der größte Wert, den dieser Parameter annehmen darf
        /// </summary>
        public float MaxValue { get; set; }

        /// <summary>
        /// Die Schrittweite, mit der der Wert von MinValue nach MaxValue erhöht werden kann
        /// </summary>
        public float StepSize { get; set; }
        #endregion

        #region Helper 
        /// <summary>
        /// Ist der Property <see cref="MinValue"/> gesetzt?
        /// </summary>
        public bool HasMinValue { get => !float.IsNaN(MinValue); }

        /// <summary>
        /// Ist der Property <see cref="MaxValue"/> gesetzt?
        /// </summary>
        public bool HasMaxValue { get => !float.IsNaN(MaxValue); }

        /// <summary>
        /// Ist der Property <see cref="DefaultValue"/> gesetzt?
        /// </summary>
        public bool HasDefaultValue { get => !float.IsNaN(DefaultValue); }

        /// <summary>
        /// Ist der Property <see cref="StepSize"/> gesetzt?
        /// </summary>
        public bool HasStepSize { get => !float.IsNaN(StepSize); }
        #endregion
    }
}
