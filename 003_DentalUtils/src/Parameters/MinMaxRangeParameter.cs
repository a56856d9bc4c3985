using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.TestAutomation;
using Microsoft.UI.Xaml.Data;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Parameters
{
    /// <summary>
    /// Adds an inner range, RangeMin to RangeMax, inside the outer Min to Max bounds.
    /// </summary>
    public abstract class MinMaxRangeParameter<T> :  RangeParameter<T>, IMinMaxRangeParameter
        where T : IComparable<T>
    {
        #region Private Fields

        private T _holdRangeMax;
        private readonly T _defaultRangeMin;
        private T _rangeMin;
        private T _holdRangeMin;
        private readonly T _defaultRangeMax;
        private T _rangeMax;
        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// The RangeMin Parameter value has been changed.
        /// </summary>
        public AsyncEventHandler<IMinMaxRangeParameter> RangeMinChangedAsync { get; } = new();

        /// <summary>
        /// The RangeMax Parameter value has been changed.
        /// </summary>
        public AsyncEventHandler<IMinMaxRangeParameter> RangeMaxChangedAsync { get; } = new();

        #endregion Public Events

        #region Protected Constructors

        /// <summary>
        /// Intended to be used by derived classes, for having multiple maximum and minimum values.
        /// </summary>
        /// <param name="name"> The name as seen in the JSON file, must not contain any equals ('=') characters or quote marks. Without @, for example dUseMask. </param>
        /// <param name="min"> The minimum value of the parameter.</param>
        /// <param name="max">The maximum value of the parameter.</param>
        /// <param name="rangeMin">The (current) minimum value of the range of the parameter.</param>
        /// <param name="rangeMax">The (current) maximum value of the range of the parameter.</param>
        /// <param name="value">The (current) value of the parameter.</param>
        /// <param name="step">The step by which Value is de- and incremented by the respective commands.</param>
        protected MinMaxRangeParameter(string name, T min, T max, T rangeMin, T rangeMax, T value, T step) : base(name, min, max, value, step)
        {
            _defaultRangeMin = rangeMin;
            _rangeMin = rangeMin;
            _holdRangeMin = rangeMin;

            _defaultRangeMax = rangeMax;
            _rangeMax = rangeMax;
            _holdRangeMax = rangeMax;
        }
        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// Returns the (current) minimum value of the range of the parameter.
        /// </summary>
        public T RangeMin
        {
            get { return _rangeMin; }
            set
            {
                // RangeMin is only clamped to Min, not to Max or RangeMax, so it can end up above
                // RangeMax.
                if (value.CompareTo(Min) < 0)
                    value = Min;

                //The holdRange become usefull when we submit to test automation.
                if (!ExtHold)
                    _holdRangeMin = value;


                if (Set(ref _rangeMin, value))
                {
                    AfterRangeMinSetter();
                    //No waiting, no ConfigureAwait, will cause Warning so we set this function
                    RangeMinChangedAsync.InvokeNoWait(this);
                }
            }
        }
        /// <summary>
        /// Same as the RangeMin setter but awaits the handlers instead of firing them without
        /// waiting.
        /// </summary>
        protected async Task SetRangeMinAsync(T value)
        {
            if (value.CompareTo(Min) < 0)
                value = Min;

            if (!ExtHold)
                _holdRangeMin = value;


            if (Set(ref _rangeMin, value))
            {
                AfterRangeMinSetter();
                await RangeMinChangedAsync.InvokeAsync(this);
            }
        }
        /// <summary>
        /// This method is called after the property RangeMin has been changed.
        /// </summary>
        protected virtual void AfterRangeMinSetter() { }

        /// <summary>
        /// Returns the (current) maximum value of the range of the parameter.
        /// </summary>
        public T RangeMax
        {
            get { return _rangeMax; }
            set
            {
                // RangeMax is only clamped to Max, not to Min or RangeMin.
                if (value.CompareTo(Max) > 0)
                    value = Max;
                if (!ExtHold)
                    _holdRangeMax = value;


                if (Set<T>(ref _rangeMax, value, "RangeMax"))
                {
                    AfterRangeMaxSetter();
                    RangeMaxChangedAsync.InvokeNoWait(this);
                }
            }
        }
        protected async Task SetRangeMaxAsync(T value)
        {
            if (value.CompareTo(Max) > 0)
                value = Max;

            if (!ExtHold)
                _holdRangeMax = value;

            if (Set(ref _rangeMax, value))
            {
                AfterRangeMaxSetter();
                await RangeMaxChangedAsync.InvokeAsync(this);
            }
        }

        /// <summary>
        /// This method is called after the property RangeMax has been changed.
        /// </summary>
        protected virtual void AfterRangeMaxSetter() { }

        #endregion Public Properties

        #region Public Methods

        /// <summary> 
        /// When other views ar constructed, they need to know to update, ResendEvents will trigger
        /// </summary>
        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(RangeMin));
            OnPropertyChanged(nameof(RangeMax));
            base.ResendEvents();
        }

        /// <summary>
        /// This is saved to file as Name="Value"="RangeMin"="RangeMax".
        /// </summary>
        public override string Save()
        {
            // Default parameters write nothing, so files hold only changed values. A value 2 with
            // range 1 to 3 gives: Name="2"="1"="3".
            return IsDefault? string.Empty : $"{System.Environment.NewLine}{Name}=\"{ConvertToString(Value)}\"=\"{ConvertToString(RangeMin)}\"=\"{ConvertToString(RangeMax)}\"";
        }

        /// <summary>
        /// Restores the (current) state of the <see cref="IValueParameter"/>.
        /// </summary>
        /// <param name="text">Text block.</param>
        /// <returns>true if restoring was successful, otherwise false.</returns>
        public override bool Restore(string text)
        {
            // Splitting on both '=' and quotes with empty entries removed turns Name="2"="1"="3"
            // into four parts and Name="2" into two; a bare value gives one.
            string[] parts = text.Split(new char[] { '=', '"' }, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.Length)
            {
                //A = "C no name
                case 1:
                    // Forms without a range put the range back to its defaults.
                    SetParameter(ConvertFromString(parts[0]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                //A = "C  name =
                case 2:
                    if (!Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase)) return false;
                    SetParameter(ConvertFromString(parts[1]), _defaultRangeMin, _defaultRangeMax);
                    return true;

                //A = "C" "C" "C name = = = =
                case 4:
                    if (!Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase)) return false;
                    SetParameter(ConvertFromString(parts[1]), ConvertFromString(parts[2]), ConvertFromString(parts[3]));
                    return true;

                // Three parts or more than four are rejected and nothing changes.
                default:
                    return false;
            }
        }
        private void SetParameter(T value ,T rangeMin, T rangeMax )
        {
            //make sure not to trigger
            if (DefaultComparer.Equals(Value, value) is false)
                Value = value;

            if (DefaultComparer.Equals(RangeMin, rangeMin) is false)
                RangeMin = rangeMin;

            if (DefaultComparer.Equals(RangeMax, rangeMax) is false)
                RangeMax = rangeMax;
        }

        public override async Task<bool> RestoreAsync(string text)
        {
            string[] parts = text.Split(new char[] { '=', '"' }, StringSplitOptions.RemoveEmptyEntries);
            switch (parts.Length)
            {
                case 1:
                    await SetParameterAsync(ConvertFromString(parts[0]), _defaultRangeMin, _defaultRangeMax);
                    return true;
                case 2:
                    if (!Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase)) return false;
                    await SetParameterAsync(ConvertFromString(parts[1]), _defaultRangeMin, _defaultRangeMax);
                    return true;
                case 4:
                    if (!Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase)) return false;
                    await SetParameterAsync(ConvertFromString(parts[1]), ConvertFromString(parts[2]), ConvertFromString(parts[3]));
                    return true;
                default:
                    return false;
            }
        }

        private async Task SetParameterAsync(T value, T rangeMin, T rangeMax)
        {
            if (DefaultComparer.Equals(Value, value) is false)
                await SetValueAsync(value);

            if (DefaultComparer.Equals(RangeMin, rangeMin) is false)
                await SetRangeMinAsync(rangeMin);

            if (DefaultComparer.Equals(RangeMax, rangeMax) is false)
                await SetRangeMaxAsync(rangeMax);
        }

        /// <summary>
        /// The parameter counts as default only when the value and both range ends match their
        /// defaults.
        /// </summary>
        public override bool IsDefault => base.IsDefault && DefaultComparer.Equals(RangeMax, _defaultRangeMax) && DefaultComparer.Equals(RangeMin, _defaultRangeMin);

        public override async Task ResetToDefaultAsync(bool callCallback = true)
        {
            await base.ResetToDefaultAsync(callCallback);
            // RangeMax is reset before RangeMin, both after the base value.
            await SetRangeMaxAsync(_defaultRangeMax);
            await SetRangeMinAsync(_defaultRangeMin);
        }
        #endregion Public Methods

        #region Protected Methods

        protected override async Task HoldSetterAsync(bool hold)
        {
            //don't move this line, to assure fast refresh of hold button
            if (hold)
                return;

            //Check of anything is changed
            bool firstCondition = HoldSetterValueCondition();
            bool rangeMinAreEqual = DefaultComparer.Equals(_holdRangeMin, RangeMin);
            bool rangeMaxAreEqual = DefaultComparer.Equals(_holdRangeMax, RangeMax);

            if (firstCondition && rangeMinAreEqual && rangeMaxAreEqual)
                return;

            // The held copies are brought up to date before any handler runs, so a handler that
            // changes the range is measured against the new baseline.
            HoldSetterValueAddon();
            _holdRangeMin = RangeMin;
            _holdRangeMax = RangeMax;

            // With HoldFeature off, the held copies are still refreshed but no events fire and
            // nothing is captured.
            if (HoldFeature)
            {
                if(!firstCondition)
                    await OnValueChangedAsync();

                if (!rangeMinAreEqual)
                    await RangeMinChangedAsync.InvokeAsync(this);

                if (!rangeMaxAreEqual)
                    await RangeMaxChangedAsync.InvokeAsync(this);

                //Automatic test, captures the changes.
                ChangesCapture.Instance.AddVP(Name, Save());
            }
        }
        #endregion Protected Methods

        #region Public Properties

        public string StringRangeMin => RangeMin.ToString();
        public string StringRangeMax => RangeMax.ToString();

        #endregion Public Properties
    }
}
