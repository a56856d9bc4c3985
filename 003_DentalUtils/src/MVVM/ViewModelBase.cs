/*
 * Base class for view models that owns the UI properties, code properties and relay commands
 * attached to it, and disposes them when the view model is disposed. The constructor takes a
 * number from a shared counter and builds the settings, help and help-desk commands. Unless the
 * instance reports itself as a data service object, the constructor also registers it with
 * AppLifetime for disposal and for suspend and resume callbacks. Setters compare the new value,
 * store it, then queue PropertyChanged to the UI thread without waiting. Attached properties are
 * guarded by locks and cached as arrays that are rebuilt lazily after each change. Translation
 * support registers the instance with the translator once, and refreshes dependent properties when
 * triggered.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Microsoft.UI.Xaml;

using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Pages;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace Dental.Utils.MVVM
{
    public abstract class ViewModelBase : IPropertyChanged, IDisposable
    {
        /// <summary>
        /// Starts at 0; Dispose swaps it to 1 atomically, so the teardown runs once even if several
        /// threads call Dispose at the same moment.
        /// </summary>
        private int _disposedAlready;

        /// <summary>
        /// Number drawn from the shared counter in AllRelayCommands during construction;
        /// GetUniqueID returns it.
        /// </summary>
        [JsonIgnore]
        private long _uniqueID;

        /// <summary>
        /// UI properties registered through AttachProperty(IUIProperty). This is a set, so
        /// attaching the same property twice keeps a single entry. The UniqueID getter also reads
        /// it.
        /// </summary>
        private readonly HashSet<IUIProperty> _properties = new HashSet<IUIProperty>();
        /// <summary>
        /// Snapshot of _properties returned by EnumerateAttachedProperties. Each attach sets it to
        /// null so the next read rebuilds it. It is read and written only under the lock on
        /// _properties.
        /// </summary>
        private IUIProperty[] _propertiesBlock = Array.Empty<IUIProperty>();

        /// <summary>
        /// Code properties are kept in a list, so attaching the same one twice leaves two entries,
        /// and disposal then reaches it twice.
        /// </summary>
        private readonly List<IProperty> _codeProperties = new List<IProperty>();
        private IProperty[] _codePropertiesBlock = Array.Empty<IProperty>();

        /// <summary>
        /// True until the instance has registered with the translator, either through the
        /// TranslationHook getter or through Translate.
        /// </summary>
        [JsonIgnore]
        private bool _translationHook = true;
        /// <summary>
        /// Properties refreshed by TriggerTranslationHook. It is lazy, so view models that never
        /// call Translate never allocate the list.
        /// </summary>
        [JsonIgnore]
        private readonly Lazy<List<ISyncProperty>> _translationDependent = new Lazy<List<ISyncProperty>>();

        /// <summary>
        /// Commands registered through AttachRelayCommand; each one is disposed along with the view
        /// model.
        /// </summary>
        [JsonIgnore]
        private readonly List<IRelayCommand> _relayCommands = new List<IRelayCommand>();

        // ReSharper disable once VirtualMemberCallInConstructor
        protected ViewModelBase()
        {
            // Interlocked keeps the numbers distinct when view models are created on different
            // threads; if the counter holds 41, this instance gets 42.
            _uniqueID = Interlocked.Increment(ref AllRelayCommands.IDCounter);

            // The settings command navigates to the settings page; its RCCA lets it bypass the
            // full lock screen.
            SettingsPageCommand = new RelayCommand(SettingsCommandRCCA,
                                                   null,
                                                   () =>
                                                   {
                                                       AppInitializer.Instance.SN.NavigateTo<SettingsPage>();
                                                   });

            // Runs after SettingsPageCommand is assigned and reads the virtual NeedsThemeUpdates
            // and DataServiceObject. Overrides therefore run before the derived constructor body
            // and see that class's fields still at their defaults.
            PlatformDependentCtor();
        }

        private void PlatformDependentCtor()
        {
            // The value is computed automatically from Help.IsHelpDeskDefined rather than being
            // set by hand.
            IsHelpDeskDefined = new UIPropertyS<bool>(UID(nameof(IsHelpDeskDefined)),
                                                      UIAutoCompute.Get<bool>(Help.IsHelpDeskDefined));

            // ReSharper disable once VirtualMemberCallInConstructor
            HelpCommand = new AsyncRelayCommand<string>(HelpCommandRCCA,
                                                        null,
                                                        Help.HelpImplAsync);

            // ReSharper disable once VirtualMemberCallInConstructor
            HelpDeskCommand = new AsyncRelayCommand(HelpDeskCommandRCCA,
                                                    null,
                                                    Help.HelpDeskImplAsync);
            // The theme property is created on the first read of RequestedTheme. Only instances
            // with NeedsThemeUpdates force that read here and hand the property to the Themer.
            _requestedTheme = new Lazy<UIPropertyS<ElementTheme>>(() => new UIPropertyS<ElementTheme>(UID(nameof(RequestedTheme)),
                                                                                                      Themer.Instance.GetConnector()));
            if (NeedsThemeUpdates)
                Themer.Instance.Add(RequestedTheme);

            // Data service objects skip all three AppLifetime registrations. PlatformDependentDtor
            // removes the registrations again during Dispose.
            if(!DataServiceObject)
            {
                AppLifetime.RegisterToDispose(this);
                AppLifetime.Suspending.Add(OnSuspendingAsync);
                AppLifetime.Resuming.Add(OnResumingAsync);
            }
        }

        /// <summary>
        /// Override to do work when the app suspends; it is only hooked up for instances that are
        /// not data service objects.
        /// </summary>
        protected virtual Task OnSuspendingAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnResumingAsync()
        {
            return Task.CompletedTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This overload has no CallerMemberName attribute, so the caller must pass the property
        /// name.
        /// </summary>
        public bool Set<T>(ref T field, T newValue, string propertyName)
        {
            return Set(ref field, newValue, propertyName, null);
        }
        
        public void CoreRaisePropertyChanged(string propertyName)
        {
            // The handler is captured before the work is queued, so listeners added after this
            // point miss this notification.
            var handler = PropertyChanged;
            if (handler is null)
                return;
            // RunInUINoWait queues the call to the UI thread and returns at once, so listeners can
            // see the change after the setter has already returned.
            AsyncTasks.RunInUINoWait(()=>RaisePropertyChanged(handler, propertyName, null));
        }

        /// <summary>
        /// Raises the caller's member name first, then each name in notifyProperties in order; all
        /// of them go in one queued UI call.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null, params string[] notifyProperties)
        {
            var handler = PropertyChanged;
            if (handler is null)
                return;
            AsyncTasks.RunInUINoWait(()=>RaisePropertyChanged(handler, propertyName, notifyProperties));
        }

        /// <summary>
        /// Runs on the UI thread. COM, null-reference and argument exceptions from a listener are
        /// logged and skip the remaining names; any other exception propagates.
        /// </summary>
        private void RaisePropertyChanged(PropertyChangedEventHandler handler, string propertyName, string[] notifyProperties)
        {
            try
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
                if (notifyProperties is null)
                    return;
                foreach(var np in notifyProperties)
                    handler.Invoke(this, new PropertyChangedEventArgs(np));
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                RunningLog.Instance.LogException(e);
            }
            catch (NullReferenceException e)
            {
                RunningLog.Instance.LogException(e);
            }
            catch (ArgumentException e)
            {
                RunningLog.Instance.LogException(e);
            }
        }

        public bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null, params string[] notifyProperties)
        {
            // Equal values, judged by the default comparer, return false and raise nothing:
            // setting 5 over 5 is a no-op.
            if (EqualityComparer<T>.Default.Equals(field, newValue)) return false;
            field = newValue;
            RaisePropertyChanged(propertyName, notifyProperties);
            return true;
        }

        public bool AtomicSet(ref int field, int newValue, [CallerMemberName] string propertyName = null, params string[] notifyProperties)
        {
            // Exchange stores the value and returns the old one in a single step. With field 3 and
            // newValue 7, prv is 3, so the change is raised and true is returned; a second call
            // with 7 gets prv 7 and returns false.
            var prv = Interlocked.Exchange(ref field, newValue);
            if (prv == newValue) return false;
            field = newValue;
            RaisePropertyChanged(propertyName, notifyProperties);
            return true;
        }
        
        /// <summary>
        /// In fail-fast mode BeforeDisposal is skipped, and in exit-fast mode the attached
        /// properties and commands are not disposed. The relay-command registry is told about the
        /// owner in every case.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            AllRelayCommands.OnOwnerDisposed(this);

            if(!AppInitializer.Instance.FailFastMode)
                BeforeDisposal?.Invoke(this, EventArgs.Empty);

            if (!AppInitializer.Instance.ExitFastMode)
            {
                IUIProperty[] props;
                lock (_properties)
                {
                    // Snapshot and clear under the lock, then dispose outside it, so each Dispose
                    // call runs without holding the lock. The cache is set to an empty array
                    // rather than null, so later enumeration returns empty without rebuilding.
                    props = _properties.ToArray();
                    _properties.Clear();
                    _propertiesBlock = Array.Empty<IUIProperty>();
                }

                foreach (var p in props)
                    p.Dispose();

                IProperty[] codeProps;
                lock (_codeProperties)
                {
                    codeProps = _codeProperties.ToArray();
                    _codeProperties.Clear();
                    _codePropertiesBlock = Array.Empty<IProperty>();
                }

                foreach (var p in codeProps)
                    p.Dispose();

                IRelayCommand[] cmds;
                lock (_relayCommands)
                {
                    cmds = _relayCommands.ToArray();
                    _relayCommands.Clear();
                }
                foreach (var cmd in cmds)
                    cmd.Dispose();
            }
            
            // Only DisposeManaged depends on disposing; all the teardown above runs either way.
            if (!disposing) 
                return;
            DisposeManaged();
        }

        /// <summary>
        /// Override for extra cleanup; it runs after the attached properties and commands have been
        /// disposed.
        /// </summary>
        protected virtual void DisposeManaged()
        {
        }

        public void Dispose()
        {
            // ReSharper disable once InconsistentlySynchronizedField
            var prv = Interlocked.Exchange(ref _disposedAlready, 1);
            if (prv != 0)
                return;

            // The lifetime registrations are removed first, so suspend and resume callbacks no
            // longer reach this instance while it is being torn down.
            PlatformDependentDtor();

            // Do not change this code. Place cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        private void PlatformDependentDtor()
        {
            AppLifetime.Suspending.Remove(OnSuspendingAsync);
            AppLifetime.Resuming.Remove(OnResumingAsync);
            AppLifetime.UnregisterToDispose(this);
        }

        #region Ability to change translations after creation
        /// <summary>
        /// Returns the same cached array until the next attach, so callers share it and should not
        /// modify it.
        /// </summary>
        public IUIProperty[] EnumerateAttachedProperties()
        {
            lock(_properties)
                return _propertiesBlock ??= _properties.ToArray();
        }

        public IProperty[] EnumerateCodeProperties()
        {
            lock(_codeProperties)
                return _codePropertiesBlock ??= _codeProperties.ToArray();
        }

        /// <summary>
        /// Builds a new list on every call, with the UI properties first and then the code
        /// properties, each collection read under its own lock.
        /// </summary>
        public List<IProperty> EnumerateAllProperties()
        {
            List<IProperty> all = new List<IProperty>();

            lock (_properties)
                all.AddRange(_properties);

            lock (_codeProperties)
                all.AddRange(_codeProperties);
            
            return all;
        }

        public void AttachProperty(IUIProperty p)
        {
            lock (_properties)
            {
                _properties.Add(p);
                // Setting the cache to null makes the next EnumerateAttachedProperties rebuild the
                // snapshot.
                _propertiesBlock = null;
            }
        }

        public void AttachProperty(IProperty p)
        {
            lock (_codeProperties)
            {
                _codeProperties.Add(p);
                _codePropertiesBlock = null;
            }
        }

        public void AttachProperties(params IProperty[] ps)
        {
            lock (_codeProperties)
            {
                _codeProperties.AddRange(ps);
                _codePropertiesBlock = null;
            }
        }

        /// <summary>
        /// Returns false when copying to itself. The non-short-circuit | makes sure CopyFieldsTo
        /// always runs, and the result is true if either copy reported a change.
        /// </summary>
        public bool FullCopyTo(IPropertyChanged dst)
        {
            if (ReferenceEquals(this, dst)) return false;

            return PropertyChangedExtensions.FullCopyTo(this, dst) |
                   CopyFieldsTo(dst);
        }

        public bool CopyTo(IPropertyChanged dst)
        {
            if (ReferenceEquals(this, dst)) return false;
            return PropertyChangedExtensions.CopyTo(this, dst) |
                   CopyFieldsTo(dst);
        }

        /// <summary>
        /// To be called instead of the individual <see cref="ISyncPropertyByType{T}.CopyTo"/> calls
        /// </summary>
        protected virtual bool CopyFieldsTo(IPropertyChanged dst)
        {
            return false;
        }

        public void CopyTo(IPropertyChanged dst, IUIProperty srcP)
        {
            PropertyChangedExtensions.CopyTo(this, dst, srcP);
        }

        public void ComputeHash(ISyncPropertyByType<int> dst)
        {
            PropertyChangedExtensions.ComputeHash(this, dst);
        }

        public event EventHandler BeforeDisposal;

        public bool TranslationHook
        {
            // The first read registers the view model with the translator and clears the flag;
            // later reads just return the flag.
            get
            {
                if (_translationHook)
                {
                    Translator.Instance.Add(this);
                    _translationHook = false;
                }

                return _translationHook;
            }
        }

        [JsonIgnore]
        public string UniqueID
        {
            get
            {
                // Starts from the runtime type name and appends ":" plus Universal for each
                // property whose Key is true, in the set's enumeration order. Type A.B with key
                // properties whose Universal values are x and y gives "A.B:x:y".
                lock (_properties)
                {
                    return _properties.Where(p => p.Key).Aggregate(GetType().ToString(),
                                                             (current, p) => current + (":" + p.Universal));
                }
            }
        }

        [JsonIgnore]
        public virtual bool DataServiceObject => false;

        [JsonIgnore]
        public virtual bool NeedsThemeUpdates => false;

        public void TriggerTranslationHook()
        {
            // Notifies bindings about TranslationHook, then refreshes each dependent property. If
            // Translate was never called, the lazy list is never created and nothing more runs.
            RaisePropertyChanged(nameof(TranslationHook));
            
            if (!_translationDependent.IsValueCreated) return;
            foreach (var p in _translationDependent.Value)
                p.UpdateSelfAndDependent();
        }

        /// <summary>
        /// Registers the view model with the translator on first use, then records p. The list does
        /// not check for duplicates.
        /// </summary>
        public void Translate(ISyncProperty p)
        {
            if (_translationHook)
            {
                Translator.Instance.Add(this);
                _translationHook = false;
            }

            _translationDependent.Value.Add(p);
        }

        public virtual bool ProcessMouseWheel(int delta, bool ctrl, bool shift, bool alt) => false;

        /// <summary>
        /// Interning the name lets repeated IDs built from the same string share one instance.
        /// </summary>
        protected UniqueID UID(string s) => new UniqueID(this, StringInterner.Instance.Intern(s));
        /// <summary>
        /// Named after the member the property is stored in; see UniqueID.
        /// </summary>
        protected UniqueID UID() => new UniqueID(this);
        protected RCCA RCCA() => new RCCA(new UniqueID(this));
        protected RCCA RCCA(string s, 
                            bool bypassFullLockScreen = false,
                            bool bypassSoftLockScreen = false,
                            bool reentrant = false,
                            bool skipTAFAction = false) => 
            new RCCA(this, 
                     StringInterner.Instance.Intern(s), 
                     bypassFullLockScreen, 
                     bypassSoftLockScreen,
                     reentrant,
                     skipTAFAction);

        protected void Assign<T>(out T place, T what)
            where T : IUIProperty
        {
            place = what;
        }
        #endregion


        #region Relay commands
        /// <summary>
        /// There is no duplicate check, so a command attached twice gets disposed twice.
        /// </summary>
        public void AttachRelayCommand(IRelayCommand cmd)
        {
            lock (_relayCommands)
                _relayCommands.Add(cmd);
        }

        public List<IRelayCommand> EnumerateAllRelayCommands()
        {
            lock (_relayCommands)
                return _relayCommands.ToList();
        }

        /// <summary>
        /// Matches the command name by ordinal comparison and returns the first match, or null when
        /// none matches.
        /// </summary>
        public IRelayCommand GetRelayCommand(string id)
        {
            lock (_relayCommands)
                return _relayCommands.FirstOrDefault(rc => string.Equals(rc.Rcca.UniqueID.Name, 
                                                                         id, StringComparison.Ordinal));
        }
        #endregion


        #region Standard commands
        [JsonIgnore]
        public IRelayCommand SettingsPageCommand { get; protected set; }
        [JsonIgnore]
        protected RCCA SettingsCommandRCCA => RCCA(nameof(SettingsPageCommand), 
                                                   bypassFullLockScreen: true); 
        #endregion


        #region Other member functions
        public long GetUniqueID() => _uniqueID;
        /// <summary>
        /// Becomes true as soon as Dispose starts, before the teardown has finished.
        /// </summary>
        public bool IsDisposed() => _disposedAlready > 0;
        #endregion


        #region Registered properties
        /// <summary>
        /// Wrapper sets this to true while it raises its Entity and SourceType notifications, and
        /// clears it afterwards.
        /// </summary>
        [JsonIgnore]
        public bool InContextChange { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public UIPropertyS<ElementTheme> RequestedTheme => _requestedTheme.Value;
        [JsonIgnore]
        [XmlIgnore]
        private Lazy<UIPropertyS<ElementTheme>> _requestedTheme;

        [JsonIgnore]
        public UIPropertyS<bool> IsHelpDeskDefined { get; private set; }

        [JsonIgnore]
        public IRelayCommand HelpCommand { get; protected set; }
        [JsonIgnore]
        protected RCCA HelpCommandRCCA => RCCA(nameof(HelpCommand), 
                                               bypassFullLockScreen: true); 

        [JsonIgnore]
        public IRelayCommand HelpDeskCommand { get; private set; }
        [JsonIgnore]
        protected RCCA HelpDeskCommandRCCA => RCCA(nameof(HelpDeskCommand), 
                                                   bypassFullLockScreen: true); 
        #endregion


        public virtual bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt) => false;
        public virtual bool ProcessKeyUp(VirtualKey key, bool ctrl, bool shift, bool alt) => false;
    }
}
