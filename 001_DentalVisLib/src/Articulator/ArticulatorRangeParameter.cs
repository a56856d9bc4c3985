/*
 * Adds bounds, a step and increment and decrement commands to a value parameter, and gives float
 * forms with and without a sub-range. ValidateValue clamps candidates to [Min, Max], and the Min
 * and Max setters pull the current value back inside. The float forms bind text fields through
 * AsTextField properties, which parse input and set HasError when the stored number differs from
 * what was typed. Add and Subtract let the generic base step a value without knowing its numeric
 * type.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Parameters;
using System;

namespace Dental.VisLib.Articulator
{
    public abstract class ArticulatorRangeParameter<T> : ArticulatorValueParameter<T>, IRangeParameter<T>
        where T : IComparable<T>
    {
        private T _max;
        private T _min;
        private T _step;
        private bool _halfWidth;

        public abstract string AsTextField { get; set; }

        /// <summary>
        /// The getters below format with this and then pass the text through TrimNumber.
        /// </summary>
        public string TextFieldFormat { get; set; } = "{0:F4}";

        /// <summary>
        /// T only has to be IComparable, so the stepping commands need these to do arithmetic.
        /// </summary>
        protected abstract T Add(T a, T b);
        protected abstract T Subtract(T a, T b);

        protected ArticulatorRangeParameter(string name, T min, T max, T value, T step, EArticulatorParameterCategory category,
            string unit, int order = Int32.MaxValue) :
            base(name, value, category, unit, order)
        {
            _min = min;
            _max = max;
            _step = step;

            // Equal bounds leave only one possible value, so such a parameter is not shown in the
            // UI.
            ExposeToUI = _min.CompareTo(_max) != 0;

            // The increment command is enabled only while the value is below Max. It adds Step to
            // the current value and awaits SetValueAsync.
            Property<bool> inRange = new(AutoCompute.Get(() => base.Value.CompareTo(_max) < 0));
            IncrementCmd = new AsyncRelayCommand(RCCA(nameof(IncrementCmd)),
                new AsyncRelayCommand.CA(true, inRange),
                () => SetValueAsync(Add(Value, _step), true));

            // The decrement command is enabled only while the value is above Min, e.g. with Min 0
            // it turns off once the value reaches 0.
            Property<bool> inRange2 = new(AutoCompute.Get(() => base.Value.CompareTo(_min) > 0));
            DecrementCmd = new AsyncRelayCommand(RCCA(nameof(DecrementCmd)),
                new AsyncRelayCommand.CA(true, inRange2),
                () => SetValueAsync(Subtract(Value, _step), true));
        }

        public T Step { get => _step; set => Set(ref _step, value); }

        public T Min
        {
            get => _min;
            set
            {
                // After the bound changes, a value below the new Min is raised to it; the Max
                // setter does the same from above.
                base.Set(ref _min, value);
                if (base.Value.CompareTo(value) < 0) base.Value = value;
            }
        }

        public T Max
        {
            get => _max;
            set
            {
                base.Set(ref _max, value);
                if (base.Value.CompareTo(value) > 0) base.Value = value;
            }
        }

        public bool HalfWidth { get => _halfWidth; set => Set(ref _halfWidth, value); }

        protected override T ValidateValue(T value)
        {
            // Clamps to [Min, Max]: with Min 0 and Max 10, 12 becomes 10 and -1 becomes 0.
            if (value.CompareTo(_min) < 0) value = _min;
            if (value.CompareTo(_max) > 0) value = _max;
            return value;
        }

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(Step));
            OnPropertyChanged(nameof(Min));
            OnPropertyChanged(nameof(Max));
            base.ResendEvents();
        }

        public IRelayCommand IncrementCmd { get; }
        public IRelayCommand DecrementCmd { get; }
    }

    /// <summary>
    /// Float parameter with a sub-range, whose value and both range ends can be edited as text.
    /// </summary>
    public class ArticulatorSingleMinMaxRangeParameter : ArticulatorMinMaxRangeParameter<float>
    {
        public ArticulatorSingleMinMaxRangeParameter(string name, float min, float max, float rangeMin, float rangeMax, float value, float step,
            EArticulatorParameterCategory category, string unit, int order = Int32.MaxValue) :
            base(name, min, max, rangeMin, rangeMax, value, step, category, unit, order)
        { }

        public override string AsTextField
        {
            // With the default format, 2.5 becomes 2.5000 before TrimNumber is applied.
            get { return String.Format(TextFieldFormat, Value).TrimNumber(); }
            set
            {
                float? v = value.AsUIFloat();
                // Text that does not parse sets the error flag and leaves the value as it was.
                if (!v.HasValue) { HasError = true; return; }
                Value = v.Value;
                // The assigned value may be clamped, e.g. with Max 5, typing 7 stores 5; the gap
                // of 2 sets HasError.
                HasError = Math.Abs(Value - v.Value) >= 0.01f;
            }
        }

        public string RangeMinAsTextField
        {
            get { return String.Format(TextFieldFormat, RangeMin).TrimNumber(); }
            set
            {
                float? v = value.AsUIFloat();
                if (!v.HasValue) { HasError = true; return; }
                // RangeMin is raised to Min if needed, so typing -3 with Min 0 stores 0 and flags
                // an error.
                RangeMin = v.Value;
                HasError = Math.Abs(RangeMin - v.Value) >= 0.01f;
            }
        }

        public string RangeMaxAsTextField
        {
            get { return String.Format(TextFieldFormat, RangeMax).TrimNumber(); }
            set
            {
                float? v = value.AsUIFloat();
                if (!v.HasValue) { HasError = true; return; }
                RangeMax = v.Value;
                HasError = Math.Abs(RangeMax - v.Value) >= 0.01f;
            }
        }

        protected override void AfterSetter()
        {
            // Each assignment of the value also refreshes the text field bound to it.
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

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(AsTextField));
            OnPropertyChanged(nameof(RangeMinAsTextField));
            OnPropertyChanged(nameof(RangeMaxAsTextField));
            base.ResendEvents();
        }

        public override string ToString() => ConvertToString(Value);

        protected override string ConvertToString(float v) => v.ToFileString();
        /// <summary>
        /// Text that AsFileFloat cannot read gives 0.
        /// </summary>
        protected override float ConvertFromString(string v) => v.AsFileFloat() ?? default;

        protected override float Add(float a, float b) => a + b;

        protected override float Subtract(float a, float b) => a - b;
    }

    /// <summary>
    /// Float parameter with bounds and a step but no sub-range.
    /// </summary>
    public class ArticulatorSingleRangeParameter : ArticulatorRangeParameter<float>
    {
        public ArticulatorSingleRangeParameter(string name, float min, float max, float value, float step,
            EArticulatorParameterCategory category, string unit, int order = Int32.MaxValue) :
            base(name, min, max, value, step, category, unit, order)
        { }

        public override string AsTextField
        {
            get => String.Format(TextFieldFormat, Value).TrimNumber();
            set
            {
                float? v = value.AsUIFloat();
                if (!v.HasValue) { HasError = true; return; }
                Value = v.Value;
                // Note: comparison is done with a v value with only 2-digit precision
                HasError = Math.Abs(Value - v.Value) >= 0.01f;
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

        public override string ToString() => ConvertToString(Value);

        /// <summary>
        /// Files use ToFileString and AsFileFloat, while text fields use TextFieldFormat and
        /// AsUIFloat.
        /// </summary>
        protected override string ConvertToString(float v) => v.ToFileString();
        protected override float ConvertFromString(string v) => v.AsFileFloat() ?? default;

        protected override float Add(float a, float b) => a + b;

        protected override float Subtract(float a, float b) => a - b;
    }
}
