/*
 * Float parameter with a single Min to Max range, changed by text entry, step commands, the mouse
 * wheel, or a NumericParameter. A NaN field on that NumericParameter keeps the given or current
 * value in its place. Every Value change is echoed to the AsTextField binding, and storage uses
 * the file float conversions.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Parameters
{
    public class SingleRangeParameter : RangeParameter<float>
    {
        #region Public Constructors

        /// <summary>
        /// From a numeric parameter, create a C parameter
        /// </summary>
        public SingleRangeParameter(string name, NumericParameter param, float min, float max, float value, float step)
            : base(name,
                 SetValueWithFallBack(param.MinValue, min),
                 SetValueWithFallBack(param.MaxValue, max),
                 param.HasDefaultValue ? SetValueWithFallBack(param.DefaultValue, value) : value,
                 SetValueWithFallBack(param.StepSize, step))
        { }

        public SingleRangeParameter(string name, float min, float max, float value, float step) : base(name, min, max, value, step) { }

        #endregion Public Constructors


        #region Public Methods

        public async Task UpdateFromParameterAsync(NumericParameter param)
        {
            // Min and Max are updated first, so the value set next is validated against the new
            // limits.
            Min = SetValueWithFallBack(param.MinValue, Min);
            Max = SetValueWithFallBack(param.MaxValue, Max);
            // The parameter's default is applied only when it reports having one; otherwise the
            // current Value is passed back unchanged.
            await SetValueAsync(param.HasDefaultValue ? SetValueWithFallBack(param.DefaultValue, Value) : Value);
            Step = SetValueWithFallBack(param.StepSize, Step);
        }

        /// <summary>
        /// Gets or sets the (current) value of the <see cref="SingleRangeParameter"/> as a string.
        /// </summary>
        public override string AsTextField
        {
            get
            {

                return string.Format(TextFieldFormat, Value).TrimNumber();
            }
            set
            {
                float? newValue = value.AsUIFloat();
                // Unparsable text sets the error flag and keeps the current value.
                if (!newValue.HasValue)
                {
                    HasError = true;
                    return;
                }

                // The flag is set once the value is set, which clears it.
                float typed = newValue.Value;
                // This runs on a background task, so the setter returns at once. HasError ends up
                // true only when the typed number lay outside Min..Max, for example 15 with Max
                // 10.
                _ = Task.Run(async () => { await SetValueAsync(typed, false, true); HasError = typed < Min || typed > Max; });
            }
        }

        protected override void AfterSetter()
        {
            OnPropertyChanged(nameof(AsTextField));
            base.AfterSetter();
        }

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(AsTextField));
            base.ResendEvents();
        }

        public Task IncreaseAsync()
        {
            return SetValueAsync(Value + Step);
        }

        public Task DecreaseAsync()
        {
            return SetValueAsync(Value - Step);
        }

        public void ProcessMouseWheel(int delta)
        {
            // A positive delta steps up, and zero or a negative delta steps down; either way the
            // step runs on a background task that is not awaited.
            if (delta > 0)
                Task.Run(IncreaseAsync);
            else
                Task.Run(DecreaseAsync);
        }

        protected static float SetValueWithFallBack(float suggested, float fallBack)
        {
            // Returns suggested unless it is NaN, so (NaN, 5) gives 5 and (2, 5) gives 2.
            float tempval = fallBack;
            if (!float.IsNaN(suggested))
                tempval = suggested;
            return tempval;
        }
        #endregion Public Methods

        #region Protected Methods
        public override string ToString()
        {
            return ConvertToString(Value);
        }

        protected override string ConvertToString(float v)
        {
            return v.ToFileString();
        }

        /// <summary>
        /// Stored text that does not parse restores as 0.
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
        #endregion Protected methods
    }
}
