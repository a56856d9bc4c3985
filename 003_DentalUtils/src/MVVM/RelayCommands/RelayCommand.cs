/*
 * Provides the concrete synchronous relay commands. The non-generic form adapts a parameterless
 * action onto an int-typed command whose parameter is ignored. The generic form passes Action<T>
 * straight through. Each nested CA class only picks which TypedCtorArgs constructor to use, with a
 * boolean predicate, a property match, an index provider or a value collection.
 */
using System;
using System.Collections.ObjectModel;

namespace Dental.Utils.MVVM.RelayCommands
{
    public class RelayCommand(
        RCCA rcca,
        RelayCommand.CA ca,
        Action executeFunc)
            : InternalSyncRelayCommand<int>(_ => executeFunc(), rcca, ca)
    {
        /// <summary>
        /// The null CA is replaced in RelayCommandBase by a default TypedCtorArgs whose predicate
        /// always returns true.
        /// </summary>
        public RelayCommand(RCCA rcca, Action executeFunc) : this(rcca, null!, executeFunc) { }
        public class CA : TypedCtorArgs
        {
            public CA(Func<bool>? canExecuteFunc = null) : base(canExecuteFunc) { }
            public CA(bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty)
                : base(canExecuteMatch, canExecuteProperty) { }
        }
    }

    public class RelayCommand<T>(
        RCCA rcca,
        RelayCommand<T>.CA ca,
        Action<T> executeFunc)
            : InternalSyncRelayCommand<T>(executeFunc, rcca, ca)
    {
        public RelayCommand(RCCA rcca, Action<T> executeFunc) : this(rcca, null!, executeFunc) { }

        public new class CA : TypedCtorArgs
        {
            public CA(IIndexedOnByType<T> indexedOn)
                : base(indexedOn) { }
            public CA(Func<T, bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
                : base(canExecuteFunc, indexedOn) { }
            public CA(bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
                : base(canExecuteMatch, canExecuteProperty, indexedOn) { }
            /// <summary>
            /// Supplying values switches Encode/Decode to identify items by their UniqueID within
            /// this collection instead of by a type codec.
            /// </summary>
            public CA(ObservableCollection<T> values, Func<T, bool>? canExecuteFunc = null, IIndexedOnByType<T>? indexedOn = null)
                : base(values, canExecuteFunc, indexedOn) { }
            public CA(ObservableCollection<T> values, bool canExecuteMatch, ManagedProperties.IPropertyByType<bool> canExecuteProperty, IIndexedOnByType<T>? indexedOn = null)
                : base(values, canExecuteMatch, canExecuteProperty, indexedOn) { }
        }

    }

}
