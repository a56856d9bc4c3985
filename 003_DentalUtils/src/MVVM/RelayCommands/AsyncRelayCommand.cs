/*
 * Defines async commands whose work runs as a Task, plus argument types that set when they may
 * run. Both the parameterless and the typed command pass into one internal generic class. Running
 * a command checks CanExecute, records the activation for test automation when collection is on,
 * and sets InExecution until the task ends. A second entry point replays a recorded activation
 * from its string key, checking its own readiness conditions and reporting each refusal to the
 * capture service instead of running.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dental.Utils.MVVM.RelayCommands
{
    /// <summary>
    /// The wrapped delegate discards its argument, so the int type argument only satisfies the
    /// generic base.
    /// </summary>
    public class AsyncRelayCommand(
        RCCA rcca,
        AsyncRelayCommand.CA ca,
        Func<Task> executeFuncAsync)
            : InternalAsyncRelayCommand<int>(_ => executeFuncAsync(), rcca, ca)
    {
        public AsyncRelayCommand(RCCA rcca, Func<Task> executeFuncAsync) : this(rcca, null!, executeFuncAsync) { }

        public class CA : TypedCtorArgs
        {
            public CA(Func<bool>? canExecuteFunc = null) : base(canExecuteFunc) { }
            public CA(bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty)
                : base(canExecuteMatch, canExecuteProperty) { }
        }
    }

    public class AsyncRelayCommand<T>(
        RCCA rcca,
        AsyncRelayCommand<T>.CA ca,
        Func<T, Task> executeFuncAsync)
            : InternalAsyncRelayCommand<T>(executeFuncAsync, rcca, ca)
    {
        public AsyncRelayCommand(RCCA rcca, Func<T, Task> executeFuncAsync) : this(rcca, null!, executeFuncAsync) { }

        public new class CA : TypedCtorArgs
        {
            public CA(IIndexedOnByType<T> indexedOn)
                : base(indexedOn) { }
            public CA(Func<T, bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
                : base(canExecuteFunc, indexedOn) { }
            public CA(bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
                : base(canExecuteMatch, canExecuteProperty, indexedOn) { }
            public CA(ObservableCollection<T> values, Func<T, bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
                : base(values, canExecuteFunc, indexedOn) { }
            public CA(ObservableCollection<T> values, bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
                : base(values, canExecuteMatch, canExecuteProperty, indexedOn) { }
        }
    }

    /// <summary>
    /// Argument set built from an observable collection of values, plus either a condition
    /// (whole-command or per element) or a bool property to match; T must raise property changes.
    /// </summary>
    public class ExTypedCtorArgs<T>
        : RelayCommandBase<T>.TypedCtorArgs
        where T : ManagedProperties.IPropertyChanged
    {
        public ExTypedCtorArgs(ObservableCollection<T> values, Func<bool>? canExecuteFunc = null)
            : base(values, canExecuteFunc) { }
        public ExTypedCtorArgs(ObservableCollection<T> values, Func<T, bool>? canExecuteFunc)
            : base(values, canExecuteFunc) { }
        public ExTypedCtorArgs(ObservableCollection<T> values, bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty)
            : base(values, canExecuteMatch, canExecuteProperty) { }
    }

    public class InternalAsyncRelayCommand<T> : RelayCommandBase<T>, IAsyncRelayCommand
    {
        private readonly Func<T, Task> _executeAsync;

        public InternalAsyncRelayCommand(
            Func<T, Task>? executeAsync,
            RCCA rcca,
            RelayCommandBase<T>.TypedCtorArgs ca
                ) : base(rcca, ca)
        {
            // A null delegate becomes a no-op, so _executeAsync is never null and the awaits below
            // need no check.
            executeAsync ??= (_ => Task.CompletedTask);
            _executeAsync = executeAsync;
        }

        public override void Execute(object? parameter)
        {
            // Starts the work and returns at its first incomplete await, so callers of Execute
            // cannot wait for completion.
            ExecuteNoWait(parameter);
        }

        /// <summary>
        /// async void so it fits the void Execute; an exception from the awaited task is rethrown
        /// on the captured context instead of reaching any caller.
        /// </summary>
        private async void ExecuteNoWait(object? parameter)
        {
            await ExecuteAsync(Convert(parameter));
        }

        private async Task ExecuteAsync(T o)
        {
            // Rechecked because Execute may be called without a prior CanExecute; a refused call
            // does nothing and is not captured.
            if (!CanExecute(o))
                return;

            // Recorded before the work starts, so the event is logged even if the work later
            // throws.
            Capture(o);

            // The finally clears InExecution whether the task completes or faults.
            InExecution = true;
            try
            {
                await _executeAsync(o);
            }
            finally
            {
                InExecution = false;
            }
        }

        /// <summary>
        /// Turns the argument into a string key, through IndexedOn when one is configured and
        /// otherwise through Encode; a failed Encode silently skips the event.
        /// </summary>
        private void Capture(T o)
        {
            if (TestAutomation.ChangesCapture.Instance.Collect.Value)
            {
                bool success;
                string output;
                if (Ca?.IndexedOn != null)
                {
                    success = true;
                    output = Ca.IndexedOn.TypedIndexOf(o);
                }
                else
                {
                    Encode(o, out success, out output);
                }
                if (success)
                {
                    TestAutomation.ChangesCapture.Instance.AddRCActivationEvent(UniqueID, output);
                }
            }
        }

        /// <summary>
        /// Replays an activation whose key s was produced by Capture, mapping it back with the
        /// matching IndexedOn or Decode rule; it does not call Capture, so a replay is not recorded
        /// again.
        /// </summary>
        public async Task ActivateFromAutomationAsync(string s)
        {
            bool success;
            T? output;
            if (Ca?.IndexedOn != null)
            {
                success = true;
                output = Ca.IndexedOn.TypedObjectOf(s);
            }
            else
            {
                Decode(s, out success, out output);
            }
            var tca = TestAutomation.ChangesCapture.Instance;
            if (!success)
            {
                tca.ReportError($"Failed to decode '{s}'");
            }
            else
            {
                // Uses AlwaysCheck and Ca.CanExecuteFunc directly rather than CanExecute, so the
                // error names which check refused the replay.
                if (!AlwaysCheck)
                {
                    tca.ReportError($"Command '{UniqueID}' was locked");
                }
                else if (!Ca!.CanExecuteFunc(output!))
                {
                    tca.ReportError($"Command '{UniqueID}' was not ready");
                }
                else
                {
                    // Same InExecution bracketing as ExecuteAsync.
                    InExecution = true;
                    try
                    {
                        await _executeAsync(output!);
                    }
                    finally
                    {
                        InExecution = false;
                    }
                }
            }
        }

    }
}
