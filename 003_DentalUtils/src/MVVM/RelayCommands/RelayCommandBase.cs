/*
 * Implements the shared core of relay commands: registration, CanExecute evaluation, change
 * notification, disposal and test-automation string encoding. The constructor registers the
 * command globally and with its owner. It also wraps an optional can-execute property so that
 * changes to it re-raise CanExecuteChanged. CanExecute combines the global lock gate AlwaysCheck
 * with the per-command predicate from TypedCtorArgs. Dispose undoes the registrations.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.TestAutomation;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Dental.Utils.MVVM.RelayCommands
{
    public abstract class RelayCommandBase<T> : IRelayCommand, IHasUniqueID
    {
        /// <summary>
        /// Every constructor leaves CanExecuteFunc non-null, defaulting to a predicate that always
        /// returns true.
        /// </summary>
        public class TypedCtorArgs
        {
            public readonly IIndexedOnByType<T>? IndexedOn;
            public readonly Func<T, bool> CanExecuteFunc;
            public readonly IPropertyByType<bool>? CanExecuteProperty;
            internal readonly ObservableCollection<T>? Values;

            public TypedCtorArgs(IIndexedOnByType<T> indexedOn)
            {
                Values = null;
                CanExecuteFunc = _ => true;
                CanExecuteProperty = null;
                IndexedOn = indexedOn;
            }

            public TypedCtorArgs(Func<bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = null;
                CanExecuteFunc = canExecuteFunc == null ? _ => true : (_ => canExecuteFunc());
                CanExecuteProperty = null;
                IndexedOn = indexedOn;
            }

            public TypedCtorArgs (Func<T, bool>? canExecuteFunc, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = null;
                CanExecuteFunc = canExecuteFunc ?? (_ => true);
                CanExecuteProperty = null;
                IndexedOn = indexedOn;
            }

            public TypedCtorArgs(bool canExecuteMatch, IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = null!;
                // The property is read on each call, so CanExecute follows its current value. With
                // canExecuteMatch false, the command is enabled exactly while the property reads
                // false.
                CanExecuteFunc = (_ => canExecuteProperty.ReadonlyValue == canExecuteMatch);
                CanExecuteProperty = canExecuteProperty;
                IndexedOn = indexedOn;
            }

            protected TypedCtorArgs(ObservableCollection<T> values, Func<bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = values;
                CanExecuteFunc = canExecuteFunc == null ? _ => true : (_ => canExecuteFunc());
                CanExecuteProperty = null;
                IndexedOn = indexedOn;
            }

            protected TypedCtorArgs(ObservableCollection<T> values, Func<T, bool>? canExecuteFunc, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = values;
                CanExecuteFunc = canExecuteFunc ?? (_ => true);
                CanExecuteProperty = null;
                IndexedOn = indexedOn;
            }

            protected TypedCtorArgs(ObservableCollection<T> values, bool canExecuteMatch, IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
            {
                Values = values;
                CanExecuteFunc = (_ => canExecuteProperty.ReadonlyValue == canExecuteMatch);
                CanExecuteProperty = canExecuteProperty;
                IndexedOn = indexedOn;
            }
        }

        bool _inExecution = false;
        public readonly TypedCtorArgs Ca;
        private readonly Property<bool>? _canExecuteProperty;

        public abstract void Execute(object? parameter);

        public bool InExecution
        {
            get => _inExecution;
            protected set
            {
                if (_inExecution == value)
                    return;
                _inExecution = value;
                RaiseCanExecuteChanged();  // InExecution affects our canexecute so must call
                                           // not using coreraisecanexecutechanged because we do not have PATD lock for reentrant commands
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as: full bypass, or ((no soft lock and
        /// no PATD, or soft bypass) and no busy message), and in either case (not executing or
        /// reentrant). Example: soft lock on, BypassSoftLockScreen true, busy message hidden, not
        /// executing gives true. Show the busy message without a full bypass and it gives false.
        /// </summary>
        protected bool AlwaysCheck => (Rcca.BypassFullLockScreen
            || ((!BusyMessage.SoftLockScreen && !AllRelayCommands.PATDBusy) || Rcca.BypassSoftLockScreen)
            && (!BusyMessage.IsShown)
            )
            && (!InExecution || Rcca.Reentrant)
            ;

        public RCCA Rcca { get; }

        UniqueID IHasUniqueID.UniqueID => Rcca.UniqueID;

        protected RelayCommandBase(RCCA rcca, TypedCtorArgs? ca)
        {
            Rcca = rcca;
            // A null ca becomes default arguments, so Ca is never null after construction.
            Ca = ca ?? new TypedCtorArgs();
            AllRelayCommands.Register(this);
            var cep = Ca.CanExecuteProperty;    // getting warning if used directly
            if (cep != null)
            {
                // The wrapper is built from the property plus RaiseCanExecuteChanged, and it is
                // disposed in Dispose.
                _canExecuteProperty = new Property<bool>(AutoCompute.Get<bool>(cep, RaiseCanExecuteChanged));
            }
            Rcca?.UniqueID.Owner?.AttachRelayCommand(this);

            PlatformDependentCtor();
        }

        private void PlatformDependentCtor()
        {
            ChangesCapture.Instance.Register(this);
        }

        public bool CanExecute(object? parameter)
        {
            return AlwaysCheck && Ca!.CanExecuteFunc(Convert(parameter));
        }

        public bool CanExecute(T parameter)
        {
            return AlwaysCheck && Ca!.CanExecuteFunc(parameter);
        }

        /// <summary>
        /// A null or wrong-typed parameter becomes default(T). For a RelayCommand (T = int), a
        /// string parameter reaches the predicate as 0.
        /// </summary>
        protected T Convert(object? o)
        {
            return o == null
                ? default!
                : (o is T to)
                    ? to
                    : default!;
        }

        public event EventHandler? CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // Marshals onto the UI thread. CoreRaiseCanExecuteChanged is the variant for callers
            // that are already on it, such as AllRelayCommands.
            AsyncTasks.RunInUINoWait(CoreRaiseCanExecuteChanged);
        }

        public void CoreRaiseCanExecuteChanged()
        {
            try
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (COMException e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        public void Dispose()
        {
            PlatformDependentDtor();

            _canExecuteProperty?.Dispose();

            AllRelayCommands.Unregister(this);
        }

        private void PlatformDependentDtor()
        {
            ChangesCapture.Instance.Unregister(this);
        }

        public string UniqueID => Rcca.UniqueID.Value;

        public override string ToString()
        {
            return UniqueID;
        }

        /// <summary>
        /// On any failure output stays null and success stays false. For a collection-backed
        /// command, the input must be an IPropertyChanged, and its UniqueID goes through the string
        /// codec.
        /// </summary>
        protected void Encode(T input, out bool success, out string output)
        {
            output = null!;
            success = false;
            if (Ca.Values != null) // special
            {
                var stringCodec = LosslessStringification.Instance.StringCodec;
                if (stringCodec == null)
                    return;
                if (input is not ManagedProperties.IPropertyChanged mpc)
                    return;
                output = stringCodec.Convert(mpc?.UniqueID);
                success = true;
            }
            else
            {
                var codec = LosslessStringification.Instance.GetCodec<T>();
                if (codec == null)
                    return;
                output = codec.Convert(input);
                success = true;
            }
        }

        protected void Decode(string input, out bool success, out T output)
        {
            output = default!;
            success = false;
            if (Ca.Values is ObservableCollection<T> coll) // special
            {
                var stringCodec = LosslessStringification.Instance.StringCodec;
                if (stringCodec == null)
                    return;
                string d = stringCodec.ConvertBack(input);
                // A linear, ordinal search of the current collection for the decoded UniqueID. If
                // nothing matches, success stays false and output stays default.
                foreach (var kv in coll.OfType<ManagedProperties.IPropertyChanged>())
                {
                    if (string.Equals(d, kv.UniqueID, StringComparison.Ordinal))
                    {
                        success = true;
                        output = (T)kv;
                        break;
                    }
                }
            }
            else
            {
                var codec = LosslessStringification.Instance.GetCodec<T>();
                if (codec == null)
                    return;
                output = codec.ConvertBack(input);
                success = true;
            }
        }
    }
}
