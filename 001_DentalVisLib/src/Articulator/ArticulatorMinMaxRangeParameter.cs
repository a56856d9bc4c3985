/*
 * Holds a value clamped to [Min, Max] plus a sub-range [RangeMin, RangeMax], and keeps InRange up
 * to date with whether the value lies inside that sub-range. RangeMin and RangeMax each have a
 * property setter, which starts its change handlers without awaiting them, and an async setter,
 * which awaits them. Both paths share the hold copies that HoldSetterAsync compares when a hold is
 * released. Save and Restore read and write all three values as one text line.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.Utils.TestAutomation;
using System;
using System.Threading.Tasks;

namespace Dental.VisLib.Articulator
{
    public abstract class ArticulatorMinMaxRangeParameter<T> : ArticulatorRangeParameter<T>, IMinMaxRangeParameter
        where T : IComparable<T>
    {
        /// <summary>
        /// The defaults are fixed in the constructor and are used by Restore, IsDefault and
        /// ResetToDefaultAsync; the hold copies record the range as it stood before a hold.
        /// </summary>
        private readonly T _defaultRangeMin;
        private T _rangeMin;
        private T _holdRangeMin;

        public T RangeMin
        {
            get => _rangeMin;
            set
            {
                // Values below Min are raised to Min, e.g. Min 0 and value -2 stores 0; RangeMax
                // is not checked here.
                if (value.CompareTo(Min) < 0) value = Min;

                // While ExtHold is true the hold copy keeps its earlier value, so HoldSetterAsync
                // can later tell whether RangeMin moved during the hold.
                if (!ExtHold) _holdRangeMin = value;
                // InRange is refreshed and handlers run only when Set reports a change; here the
                // handlers are started without awaiting them.
                if (Set(ref _rangeMin, value))
                {
                    AfterRangeMinSetter();
                    RangeMinChangedAsync.InvokeNoWait(this);
                }
            }
        }

        /// <summary>
        /// Same steps as the RangeMin setter, but the change handlers are awaited, which is why
        /// restore and reset use this path.
        /// </summary>
        protected async Task SetRangeMinAsync(T value)
        {
            if (value.CompareTo(Min) < 0) value = Min;

            if (!ExtHold) _holdRangeMin = value;
            if (Set(ref _rangeMin, value))
            {
                AfterRangeMinSetter();
                await RangeMinChangedAsync.InvokeAsync(this);
            }
        }

        protected virtual void AfterRangeMinSetter()
        {
            InRange.UpdateSelfAndDependent();
        }

        private readonly T _defaultRangeMax;
        private T _rangeMax;
        private T _holdRangeMax;

        public T RangeMax
        {
            get => _rangeMax;
            set
            {
                if (value.CompareTo(Max) > 0) value = Max;

                if (!ExtHold) _holdRangeMax = value;
                if (Set(ref _rangeMax, value))
                {
                    AfterRangeMaxSetter();
                    RangeMaxChangedAsync.InvokeNoWait(this);
                }
            }
        }

        protected async Task SetRangeMaxAsync(T value)
        {
            if (value.CompareTo(Max) > 0) value = Max;

            if (!ExtHold) _holdRangeMax = value;
            if (Set(ref _rangeMax, value))
            {
                AfterRangeMaxSetter();
                await RangeMaxChangedAsync.InvokeAsync(this);
            }
        }

        protected virtual void AfterRangeMaxSetter()
        {
            InRange.UpdateSelfAndDependent();
        }

        /// <summary>
        /// Computed from RangeMin &lt;= Value &lt;= RangeMax: with range 1..3, Value 2 gives true
        /// and Value 4 gives false. It is refreshed after every change to the value, RangeMin or
        /// RangeMax.
        /// </summary>
        public readonly Property<bool> InRange;

        protected override async Task HoldSetterAsync(bool hold)
        {
            // Work is done only when a hold is released.
            if (hold) return;

            bool valueEquals = base.HoldSetterValueCondition();
            bool minEquals = DefaultComparer.Equals(_holdRangeMin, RangeMin);
            bool maxEquals = DefaultComparer.Equals(_holdRangeMax, RangeMax);
            // Returns early when the value and both range ends still match their hold copies, so
            // an unchanged hold raises no events and records nothing.
            if (valueEquals && minEquals && maxEquals) return;

            this.HoldSetterValueAddon();

            // The hold copies are brought up to date before events run, so a later release
            // compares against the current range.
            _holdRangeMin = RangeMin;
            _holdRangeMax = RangeMax;
            // With HoldFeature on, only the parts that changed raise their events, and then the
            // saved line for this parameter is recorded in ChangesCapture.
            if (HoldFeature)
            {
                if (!valueEquals) await OnValueChangedAsync();
                if (!minEquals) await RangeMinChangedAsync.InvokeAsync(this);
                if (!maxEquals) await RangeMaxChangedAsync.InvokeAsync(this);
                ChangesCapture.Instance.AddVP(Name, Save());
            }
        }

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(RangeMin));
            OnPropertyChanged(nameof(RangeMax));
            base.ResendEvents();
        }

        public AsyncEventHandler<IMinMaxRangeParameter> RangeMinChangedAsync { get; } = new AsyncEventHandler<IMinMaxRangeParameter>();
        public AsyncEventHandler<IMinMaxRangeParameter> RangeMaxChangedAsync { get; } = new AsyncEventHandler<IMinMaxRangeParameter>();

        protected ArticulatorMinMaxRangeParameter(string name, T min, T max, T rangeMin, T rangeMax, T value, T step,
            EArticulatorParameterCategory category, string unit, int order = Int32.MaxValue) :
            base(name, min, max, value, step, category, unit, order)
        {
            _defaultRangeMin = rangeMin;
            _rangeMin = rangeMin;
            _holdRangeMin = rangeMin;
            _defaultRangeMax = rangeMax;
            _rangeMax = rangeMax;
            _holdRangeMax = rangeMax;
            // InRange reads RangeMin, Value and RangeMax, so it is built after all three have been
            // set.
            InRange = new(AutoCompute.Get(() => RangeMin.CompareTo(Value) <= 0 && Value.CompareTo(RangeMax) <= 0));
        }

        public override string Save()
        {
            // A parameter whose value and range are all at their defaults saves nothing; otherwise
            // it saves as Name="value"="rangeMin"="rangeMax".
            if (IsDefault) return String.Empty;
            else return $"\r\n{Name}=\"{ConvertToString(Value)}\"=\"{ConvertToString(RangeMin)}\"=\"{ConvertToString(RangeMax)}\"";
        }

        public override bool Restore(string text)
        {
            // Splitting on '=' and '"' with empty entries removed turns Name="1.5"="0"="2" into
            // four parts: Name, 1.5, 0, 2.
            string[] restoreStrings = text.Split(new char[] { '=', '\"' }, StringSplitOptions.RemoveEmptyEntries);
            switch (restoreStrings.Length)
            {
                // A lone token is taken as the value, and the range goes back to its defaults.
                case 1:
                    SetParameter(ConvertFromString(restoreStrings[0]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                case 2:
                    if (!Name.Equals(restoreStrings[0], StringComparison.OrdinalIgnoreCase)) return false;
                    SetParameter(ConvertFromString(restoreStrings[1]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                // Name, value, RangeMin and RangeMax; the name is matched without regard to case.
                case 4:
                    if (!Name.Equals(restoreStrings[0], StringComparison.OrdinalIgnoreCase)) return false;
                    SetParameter(ConvertFromString(restoreStrings[1]), ConvertFromString(restoreStrings[2]), ConvertFromString(restoreStrings[3]));
                    return true;

                default:
                    // Any other number of parts, such as three, is rejected and nothing is
                    // changed.
                    return false;
            }
        }

        private void SetParameter(T value, T rangeMin, T rangeMax)
        {
            // Only values that differ are assigned, in the order value, RangeMin, RangeMax, so
            // unchanged parts raise no events.
            if (!DefaultComparer.Equals(Value, value)) Value = value;
            if (!DefaultComparer.Equals(RangeMin, rangeMin)) RangeMin = rangeMin;
            if (!DefaultComparer.Equals(RangeMax, rangeMax)) RangeMax = rangeMax;
        }

        public override async Task<bool> RestoreAsync(string text)
        {
            string[] restoreStrings = text.Split(new char[] { '=', '\"' }, StringSplitOptions.RemoveEmptyEntries);
            switch (restoreStrings.Length)
            {
                case 1:
                    await SetParameterAsync(ConvertFromString(restoreStrings[0]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                case 2:
                    if (!Name.Equals(restoreStrings[0], StringComparison.OrdinalIgnoreCase)) return false;
                    await SetParameterAsync(ConvertFromString(restoreStrings[1]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                case 4:
                    if (!Name.Equals(restoreStrings[0], StringComparison.OrdinalIgnoreCase)) return false;
                    await SetParameterAsync(ConvertFromString(restoreStrings[1]), ConvertFromString(restoreStrings[2]), ConvertFromString(restoreStrings[3]));
                    return true;

                default:
                    return false;
            }
        }

        private async Task SetParameterAsync(T value, T rangeMin, T rangeMax)
        {
            if (!DefaultComparer.Equals(Value, value)) await SetValueAsync(value, true);
            if (!DefaultComparer.Equals(RangeMin, rangeMin)) await SetRangeMinAsync(rangeMin);
            if (!DefaultComparer.Equals(RangeMax, rangeMax)) await SetRangeMaxAsync(rangeMax);
        }

        public override bool IsDefault
        {
            // Default only when the inherited value check holds and both range ends equal their
            // constructor values.
            get { return base.IsDefault && DefaultComparer.Equals(RangeMax, _defaultRangeMax) && DefaultComparer.Equals(RangeMin, _defaultRangeMin); }
        }

        public override async Task ResetToDefaultAsync(bool callCallback = true)
        {
            await base.ResetToDefaultAsync(callCallback);
            // After the base reset, RangeMax is restored before RangeMin, and each handler is
            // awaited.
            await SetRangeMaxAsync(_defaultRangeMax);
            await SetRangeMinAsync(_defaultRangeMin);
        }

        protected override void AfterValueSetter()
        {
            base.AfterValueSetter();
            // A value change can move it into or out of the sub-range, so InRange is recomputed
            // here too.
            InRange.UpdateSelfAndDependent();
        }

        public string StringRangeMin => RangeMin.ToString();
        public string StringRangeMax => RangeMax.ToString();
    }
}
