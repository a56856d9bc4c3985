/*
 * Runs a synchronous command action of type T, guarded by the base class's lock and CanExecute
 * checks. Normal execution converts the raw parameter, checks CanExecute, records the activation
 * for test automation when collection is on, and runs the action with InExecution set.
 * ActivateFromAutomation does the reverse: it decodes a captured string back to a T, then replays
 * the action. It checks the lock state and the can-execute predicate separately so that each
 * failure is reported with its own message.
 */
using System;

namespace Dental.Utils.MVVM.RelayCommands
{
    public class InternalSyncRelayCommand<T> : RelayCommandBase<T>, ISyncRelayCommand
    {
        private readonly Action<T> _execute;

        public InternalSyncRelayCommand(Action<T>? execute, RCCA rcca, RelayCommandBase<T>.TypedCtorArgs ca)
            : base(rcca, ca)
        {
            // A null action becomes a no-op, so _execute is never null.
            execute ??= (_ => { });
            _execute = execute;
        }

        public override void Execute(object? parameter)
        {
            Execute(Convert(parameter));
        }

        private void Execute(T o)
        {
            // The finally also runs when CanExecute fails, but the InExecution setter ignores
            // writes that don't change its value, so that path raises nothing.
            try
            {
                if (!CanExecute(o))
                    return;

                Capture(o);

                InExecution = true;

                _execute(o);
            }
            finally
            {
                InExecution = false;
            }
        }

        private void Capture(T o)
        {
            if (TestAutomation.ChangesCapture.Instance.Collect.Value)
            {
                bool success;
                string output;
                // An index provider takes priority over the codec path, and its result always
                // counts as a successful encoding.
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

        public void ActivateFromAutomation(string s)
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
                try
                {
                    // Checked before the predicate so that a locked command is reported as
                    // "locked" rather than "not ready".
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
                        InExecution = true;

                        _execute(output!);
                    }
                }
                finally
                {
                    InExecution = false;
                }
            }
        }

    }
}
