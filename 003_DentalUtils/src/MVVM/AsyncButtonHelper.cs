/*
 * View-model state for a button that runs an optional delete action: a progress flag, a state and
 * two message lines, all created with unique IDs in the shared constructor. The delegate overloads
 * chain to it and wrap a synchronous or asynchronous action as DeleteCmd. The parameterless one
 * leaves DeleteCmd null.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Utils.MVVM
{
    public class AsyncButtonHelper : PropertyChangedBase
    {
        public readonly IRelayCommand? DeleteCmd;

        public AsyncButtonHelper()
        {
            // Turns an empty string into null, so Message and SubMessage never hold empty text.
            static string? ComputeMessage(string? value, PropertyBase<string?> self)
            {
                if (!string.IsNullOrEmpty(value))
                    return value;
                return null;
            }

            InProgress = new(UID(nameof(InProgress)));
            Message = new(UID(nameof(Message)), dependencies: new(ComputeMessage));
            SubMessage = new(UID(nameof(SubMessage)), dependencies: new(ComputeMessage));
            State = new(UID(nameof(State)));
        }

        public AsyncButtonHelper(Action delete) : this()
        {
            DeleteCmd = new RelayCommand(RCCA(nameof(DeleteCmd)), null, executeFunc: delete);
        }

        public AsyncButtonHelper(Func<Task> delete) : this()
        {
            DeleteCmd = new AsyncRelayCommand(RCCA(nameof(DeleteCmd)), null, executeFuncAsync: delete);
        }

        public UIPropertyS<bool> InProgress { get; }

        public UIPropertyC<String?> Message { get; }

        public UIPropertyC<String?> SubMessage { get; }

        public UIPropertyS<EState> State { get; }

        /// <summary>
        /// Puts every property back to idle: not running, no state and no messages.
        /// </summary>
        public void Reset()
        {
            InProgress.Set(false);
            State.Set(EState.None);
            Message.Set(null);
            SubMessage.Set(null);
        }
    }
}
