/*
 * Parameter contracts: a value parameter with name, display name, string forms, priority, unit and
 * error flag, a change event plus an async handler, saving to and restoring from text, locking,
 * holding and checks on where a change came from. On top of it sit a typed range parameter with
 * value, min, max, step and increment and decrement commands, and a min-max parameter that signals
 * range changes through async handlers.
 */
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.Utils.Parameters
{
    public interface IMinMaxRangeParameter : IValueParameter
    {
        AsyncEventHandler<IMinMaxRangeParameter> RangeMinChangedAsync { get; }
        AsyncEventHandler<IMinMaxRangeParameter> RangeMaxChangedAsync { get; }
        string StringRangeMin { get; }
        string StringRangeMax { get; }
    }

    public interface IRangeParameter<T> : IValueParameter
    {
        T Value { get; set; }
        T Min { get; set; }
        T Max { get; set; }
        T Step { get; set; }
        string AsTextField { get; set; }
        bool HalfWidth { get; set; }
        IRelayCommand DecrementCmd { get; }
        IRelayCommand IncrementCmd { get; }
    }

    /// <summary>
    /// IComparable&lt;IValueParameter&gt; lets a list of parameters be sorted with the default
    /// comparer.
    /// </summary>
    public interface IValueParameter : IComparable<IValueParameter>, IPropertyChanged
    {
        string Name { get; set; }
        string DisplayName { get; }
        string StringValue { get; }
        string NeutralStringValue { get; }
        bool Hold { get; set; }
        int Priority { get; set; }
        string Unit { get; set; }
        bool HasError { get; set; }

        /// <summary>
        /// Changes are announced twice: through a normal event that handlers subscribe to, and
        /// through a get-only AsyncEventHandler property.
        /// </summary>
        event EventHandler<IValueParameter> ValueChanged;

        AsyncEventHandler<IValueParameter> ValueChangedAsync { get; }

        /// <summary>
        /// Save returns text, and Restore and RestoreAsync take text back and each return a bool.
        /// </summary>
        string Save();
        bool Restore(string text);
        Task<bool> RestoreAsync(string text);
        Task ResetToDefaultAsync(bool callCallback);
        void Lock();
        void Unlock();
        void ResendEvents();
        bool IsChangeFromCode();
        Task HoldOffAsync();
        bool IsChangeFromCodeAuto();
        void MarkAsAuto();
    }
}
