/*
 * Contracts for managed properties: an untyped IProperty base, typed read access, and separate
 * sync and async branches for setting values, with UI variants that are owned by an
 * IPropertyChanged object. Each property exposes its dependencies, links, back-links and type
 * casts, along with default values, validators, lazy-event bindings and auto-computation. Type
 * casts can run forward and backward, and auto-computers are linked to one typed property.
 * IPropertyChanged is the owning view model: it attaches UI properties and relay commands, copies
 * properties to another owner, writes a hash into an int property, and handles key and mouse-wheel
 * input.
 */
using Dental.Utils.MVVM.LazyEvents;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Windows.System;

namespace Dental.Utils.MVVM.ManagedProperties
{
    public interface IAsyncAutoCompute<T>
    {
        void Link(IAsyncPropertyByType<T> p);
    }

    public interface IAsyncProperty : IProperty
    {
        /// <summary>
        /// The three flags match the parameters of Set and SetAsync, so the async callback path
        /// takes the same options as the sync GetCallback.
        /// </summary>
        Task GetAsyncCallback(bool enforce, bool callCallback, bool fromCode);
        Task CallChangedEventAsync();

        AsyncDependencies AsyncDependencies { get; }
        AsyncTypeCasts AsyncTypeCasts { get; }
    }

    public interface IAsyncPropertyByType<T> : IPropertyByType<T>, IAsyncProperty
    {
        /// <summary>
        /// With the defaults, SetAsync(v) runs as a code change that fires callbacks and is not
        /// enforced; unlike the sync Set, it returns no bool.
        /// </summary>
        Task SetAsync(T value, bool enforce = false, bool callCallback = true, bool fromCode = true);
        Task UpdateSelfAndDependentAsync();
    }

    public interface IAsyncTypeCast
    {
        Task ExecuteAsync(IAsyncProperty src);
        Task ExecuteForwardAsync();
        Task ExecuteBackwardAsync();
    }

    public interface IAsyncUIProperty : IAsyncProperty, IUIProperty
    {
        Task SetFromAutomationAsync(string s);
    }

    public interface IAsyncUIPropertyByType<T> : IAsyncPropertyByType<T>, IUIPropertyByType<T>, IAsyncUIProperty
    {
    }

    public interface IAutoCompute<T>
    {
        void Link(ISyncPropertyByType<T> p);
        void Update();
    }

    /// <summary>
    /// The attribute makes Newtonsoft.Json use IPropertyJSON for IProperty.
    /// </summary>
    [JsonConverter(typeof(IPropertyJSON))]
    public interface IProperty : IDisposable
    {
        /// <summary>
        /// Universal reads and writes the value as object, and SetUniversal does the same but also
        /// returns a bool.
        /// </summary>
        object Universal { get; set; }
        object UIHack { get; set; }

        bool SetUniversal(object value);
        void CallChangedEvent();
        void GetCallback(bool enforce, bool callCallback, bool fromCode);
        Type GetTypeOf();

        bool HasCustomCallback { get; }
        bool IsExternallyStored { get; }

        IEnumerable<IProperty> GetLinkedProperties();
        int GetValueHash();

        bool HasValidator { get; }

        IEnumerable<IProperty> GetDependentProperties();

        bool AutoComputed { get; set; }

        object GetDefaultValue();
        void ResetToDefaultValue();

        bool Uncopyable { get; }

        void BindLazyEvent(object o, ILazyEvent e);
        void UnbindLazyEvent(object o);

        bool Key { get; set; }
        Dependencies Dependencies { get; }
        Links Links { get; }
        BackLinks BackLinks { get; }
        TypeCasts TypeCasts { get; }
        bool InAutoComputation { get; }
    }

    public interface IPropertyByType<T> : IProperty
    {
        T ReadonlyValue { get; }

        T GetAndResetPrevious();
    }

    public interface IPropertyChanged : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The field is passed by ref, so this method can write the caller's backing field
        /// directly, and it returns a bool.
        /// </summary>
        bool Set<T>(ref T field, T newValue, string propertyName);
        void CoreRaisePropertyChanged(string propertyName);
        void AttachProperty(IUIProperty p);
        IUIProperty[] EnumerateAttachedProperties();
        IProperty[] EnumerateCodeProperties();
        List<IProperty> EnumerateAllProperties();
        /// <summary>
        /// Three copy methods are offered: FullCopyTo and CopyTo each return a bool, and the CopyTo
        /// overload that takes one UI property returns nothing.
        /// </summary>
        bool FullCopyTo(IPropertyChanged dst);
        bool CopyTo(IPropertyChanged dst);
        void CopyTo(IPropertyChanged dst, IUIProperty srcP);

        string UniqueID { get; }

        void TriggerTranslationHook();
        /// <summary>
        /// The hash is written into the given int property rather than returned.
        /// </summary>
        void ComputeHash(ISyncPropertyByType<int> dst);
        void AttachRelayCommand(IRelayCommand cmd);
        List<IRelayCommand> EnumerateAllRelayCommands();
        IRelayCommand GetRelayCommand(string id);
        /// <summary>
        /// Each input handler takes the modifier keys as three bools and returns a bool.
        /// </summary>
        bool ProcessMouseWheel(int delta, bool ctrl, bool shift, bool alt);
        /// <summary>
        /// GetUniqueID returns a long, separate from the string UniqueID above.
        /// </summary>
        long GetUniqueID();
        bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt);
        bool ProcessKeyUp(VirtualKey key, bool ctrl, bool shift, bool alt);

        UIPropertyS<ElementTheme> RequestedTheme { get; }
        bool TranslationHook { get; }
        bool InContextChange { get; set; }
    }

    public interface ISyncProperty : IProperty
    {
        void UpdateSelfAndDependent();
    }

    public interface ISyncPropertyByType<T> : IPropertyByType<T>, ISyncProperty
    {
        /// <summary>
        /// With the defaults, Set(v) is treated as a change from code that fires callbacks without
        /// enforcing.
        /// </summary>
        bool Set(T value, bool enforce = false, bool callCallback = true, bool fromCode = true);
    }

    public interface ISyncUIProperty : ISyncProperty, IUIProperty
    {
        void SetFromAutomation(string s);
    }

    public interface ISyncUIPropertyByType<T> : ISyncPropertyByType<T>, IUIPropertyByType<T>, ISyncUIProperty
    {
    }

    public interface ITypeCast : IDisposable
    {
        void Execute(IProperty src);
        void ExecuteForward();
        void ExecuteBackward();
    }

    public interface IUIProperty : IProperty
    {
        /// <summary>
        /// A UI property carries its own string UniqueID and PropertyName along with the owner it
        /// belongs to.
        /// </summary>
        string UniqueID { get; }
        string PropertyName { get; }
        IPropertyChanged Owner { get; }
    }

    public interface IUIPropertyByType<T> : IPropertyByType<T>, IUIProperty
    {
    }
}
