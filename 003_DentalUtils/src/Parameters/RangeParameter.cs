using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Parameters
{
    /// <summary>
    /// Base class for value parameters that have a single maximum and minimum value (used to display a slider in the UI).
    /// </summary>
    public abstract class RangeParameter<T> : ValueParameter<T>, IRangeParameter<T>
        where T : IComparable<T>
    {
        #region Private Fields

        private bool _halfWidth;
        private T _max;
        private T _min;
        private T _step;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the current value of a parameter as string.
        /// </summary>
        public abstract string AsTextField { get; set; }

        /// <summary>
        /// Is about how to represent the textField.
        /// </summary>
        public string TextFieldFormat { get; set; } = "{0:F4}";

        #endregion Properties

        #region Protected Constructors

        protected RangeParameter(string name, T min, T max, T value, T step) : base(name, value)
        {
            _min = min;
            _max = max;
            _step = step;
            // The increment and decrement commands are enabled only while Value is strictly inside
            // Min and Max.
            var ParameterCanBeIncreased = new Property<bool>(AutoCompute.Get(() => Value.CompareTo(_max) < 0));
            {
                // Stepping goes through SetValueAsync, so a step past a bound is clamped by
                // ValidateValue.
                IncrementCmd = new AsyncRelayCommand(RCCA(nameof(IncrementCmd)), new AsyncRelayCommand.CA(true, ParameterCanBeIncreased), () => SetValueAsync(Add(Value, _step)));
            }

            var ParameterCanBeDecreased = new Property<bool>(AutoCompute.Get(() => Value.CompareTo(_min) > 0));
            {
                DecrementCmd = new AsyncRelayCommand(RCCA(nameof(DecrementCmd)), new AsyncRelayCommand.CA(true, ParameterCanBeDecreased), () => SetValueAsync(Subtract(Value, _step)));
            }

        }

        public T Step {
            get { return _step; }
            set { Set(ref _step,value) ; }
        }

        public T Min
        {
            get { return _min; }
            set
            {
                // Narrowing Min or Max pulls Value back inside; the new bounds are not checked
                // against each other.
                Set(ref _min, value);
                if (Value.CompareTo(Min) < 0)
                    Value = Min;
            }
        }

        public T Max
        {
            get { return _max; }
            set
            {
                Set(ref _max, value);
                if (Value.CompareTo(Max) > 0)
                    Value = Max;
            }
        }

        public bool HalfWidth
        {
            get => _halfWidth;
            set => Set(ref _halfWidth, value);
        }

        #endregion Properties


        #region Protected Methods

        //how to make new values?
        protected abstract T Add(T a, T b);

        //how to make new values?
        protected abstract T Subtract(T a, T b);


        #endregion Protected Methods

        #region Protected Methods

        /// <summary>
        /// Min is checked first, so if Min is above Max the result is Max.
        /// </summary>
        protected override T ValidateValue(T value)
        {
            if (value.CompareTo(_min) < 0) 
                value = _min;

            if (value.CompareTo(_max) > 0) 
                value = _max;

            return value;
        }

        #endregion Protected Methods

        #region Public Methods

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(Step));
            OnPropertyChanged(nameof(Min));
            OnPropertyChanged(nameof(Max));
            base.ResendEvents();
        }



        /// <summary>
        /// Bounds and step are set without re-clamping; only the value passes validation, against
        /// the new bounds.
        /// </summary>
        public async Task UpdateFromValuesAsync(T min, T max, T value, T step)
        {
            Set(ref _min, min);
            Set(ref _max, max);
            Set(ref _step, step);
            
            await SetValueAsync(value);
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Get the command to increase the Value by Step.
        /// </summary>
        public IRelayCommand IncrementCmd { get; }

        /// <summary>
        /// Get the command to decrease the Value by Step.
        /// </summary>
        public IRelayCommand DecrementCmd { get; }

        #endregion Public Properties


    }
}
