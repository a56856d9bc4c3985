/*
 * Float parameter with an adjustable sub-range (RangeMin to RangeMax) inside its Min and Max
 * limits, shown in the UI as three formatted text fields. Typed text is parsed with the UI float
 * conversion, while Save and Restore use the file float conversions. Each After…Setter override
 * and ResendEvents raise change notifications for the matching text property, so bound fields
 * refresh whenever the underlying number changes.
 */
using System;

namespace Dental.Utils.Parameters
{
    public class SingleMinMaxRangeParameter : MinMaxRangeParameter<float>
    {
        #region Public Constructors
        
        public SingleMinMaxRangeParameter(string name, float min, float max, float rangeMin, float rangeMax, float value, float step)
            : base(name, min, max, rangeMin, rangeMax, value, step)
        { }

        #endregion Public Constructors


        #region Public Properties

        /// <summary>
        /// Gets or sets the (current) value of the <see cref="SingleMinMaxRangeParameter"/> as a string.
        /// </summary>
        public override string AsTextField
        {
            get
            {
               
                // Formats with TextFieldFormat, which is four decimals unless changed, before
                // TrimNumber is applied.
                return string.Format(TextFieldFormat, Value).TrimNumber();
            }
            set
            {
                float? newValue = value.AsUIFloat();
                // Unparsable text only sets the error flag and leaves Value untouched.
                if (!newValue.HasValue)
                {
                    HasError = true;
                    return;
                }

                // A number outside Min and Max is clamped and flags an error, so typing 12 with
                // Max 10 sets 10 and HasError. The flag is set once the value is set, which clears it.
                float typed = newValue.Value;
                // The update runs on a background task, so the setter returns before Value and
                // HasError change.
                _ = Task.Run(async () => { await SetValueAsync(typed, false, true); HasError = typed < Min || typed > Max; });
            }
        }

        public string RangeMinAsTextField
        {
            get => string.Format(TextFieldFormat, RangeMin).TrimNumber();
            set
            {
                float? newValue = value.AsUIFloat();
                if (!newValue.HasValue)
                {
                    HasError = true;
                    return;
                }

                // RangeMin raises anything below Min up to Min, so the stored value can differ
                // from the typed one. A difference of 0.01 or more flags an error: typing -5 with
                // Min 0 stores 0 and sets HasError.
                RangeMin = newValue.Value;
                HasError = Math.Abs(RangeMin - newValue.Value) >= 0.01f;
            }
        }

        public string RangeMaxAsTextField
        {
            get => string.Format(TextFieldFormat, RangeMax).TrimNumber();

            set
            {
                float? newValue = value.AsUIFloat();
                if (!newValue.HasValue)
                {
                    HasError = true;
                    return;
                }

                // This is the same check against the clamp to Max: typing 12 with Max 10 stores 10
                // and flags an error, while an in-range entry clears the flag.
                RangeMax = newValue.Value;
                HasError = Math.Abs(RangeMax - newValue.Value) >= 0.01f;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Keeps the value text field in step with Value after every change.
        /// </summary>
        protected override void AfterSetter()
        {
            OnPropertyChanged(nameof(AsTextField));
            base.AfterSetter();
        }

        protected override void AfterRangeMinSetter()
        {
            OnPropertyChanged(nameof(RangeMinAsTextField));
            base.AfterRangeMinSetter();
        }

        protected override void AfterRangeMaxSetter()
        {
            OnPropertyChanged(nameof(RangeMaxAsTextField));
            base.AfterRangeMaxSetter();
        }
        #endregion Protected Methods

        #region Public Methods

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(AsTextField));
            OnPropertyChanged(nameof(RangeMinAsTextField));
            OnPropertyChanged(nameof(RangeMaxAsTextField));
            base.ResendEvents();
        }
        public override string ToString()
        {
            return ConvertToString(Value);
        }

        protected override string ConvertToString(float v)
        {
            return v.ToFileString();
        }

        /// <summary>
        /// Text that does not parse as a file float restores as 0.
        /// </summary>
        protected override float ConvertFromString(string v) => v.AsFileFloat() ?? 0;

        protected override float Add(float a, float b)
        {
            return (float)(a + b);
        }

        protected override float Subtract(float a, float b)
        {
            return (float)(a - b);
        }
        #endregion Public methods
    }
}
