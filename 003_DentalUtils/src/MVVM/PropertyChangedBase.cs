/*
 * Base for view-model objects that raise property-change notifications on the UI thread and own
 * their attached UI properties, code properties, collections and relay commands. Derived classes
 * register these through the Attach methods. The enumerators return snapshots taken under each
 * list's own lock. Dispose drains the same lists, disposing properties and commands and only
 * clearing the collections. Copying and hashing go through PropertyChangedExtensions, which walks
 * the enumerated properties. Translation support registers the object with the translator on first
 * use and refreshes the dependent properties when TriggerTranslationHook is called.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Microsoft.Windows.Storage;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Windows.System;

namespace Dental.Utils.MVVM;

public abstract class PropertyChangedBase : IPropertyChanged, INotifyPropertyChanged, IDisposable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    [JsonIgnore]
    private long _uniqueID;

    [JsonIgnore]
    [XmlIgnore]
    private Lazy<UIPropertyS<ElementTheme>> _requestedTheme;

    public virtual bool ProcessMouseWheel(int delta, bool ctrl, bool shift, bool alt)
    {
        return false;
    }

    public long GetUniqueID()
    {
        return _uniqueID;
    }

    [JsonIgnore]
    private readonly HashSet<IUIProperty> _properties = new();

    [JsonIgnore]
    private readonly List<IProperty> _codeProperties = new();

    private readonly List<ICompatibleCollection> _compatibleCollections = new();
    private readonly List<IManagedList> _compatibleLists = new();

    [JsonIgnore]
    private bool _translationHook = true;

    [JsonIgnore]
    private readonly Lazy<List<ISyncProperty>> _translationDependent = new Lazy<List<ISyncProperty>>();

    [JsonIgnore]
    private readonly List<IRelayCommand> _relayCommands = new();

    [JsonConstructor]
    protected PropertyChangedBase()
    {
        // Interlocked increment gives distinct IDs even when objects are built on several threads
        // at once; relay commands draw from the same counter.
        _uniqueID = Interlocked.Increment(ref AllRelayCommands.IDCounter);
        PlatformDependentCtor();
    }

#pragma warning disable CS8618
    private void PlatformDependentCtor()
    {
        // The theme property is keyed by the member name and bound to the themer's connector at
        // the moment it is first built.
        _requestedTheme = new Lazy<UIPropertyS<ElementTheme>>(() => new UIPropertyS<ElementTheme>(UID(nameof(RequestedTheme)), (UIPropertyCA<ElementTheme>)Themer.Instance.GetConnector()));
    }
#pragma warning restore CS8618

    /// <summary>
    /// Drops every subscriber at once.
    /// </summary>
    protected void ResetPropertyChangedEvent() => PropertyChanged = null;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Raising is queued to the UI thread without waiting, so handlers may run after the setter
        // that caused it has returned.
        AsyncTasks.RunInUINoWait(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    public bool Set<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise nothing and return false; setting 5 over 5 leaves handlers silent.
        if (EqualityComparer<T>.Default.Equals(field, newValue))
            return false;

        field = newValue;
        OnPropertyChanged(propertyName);
        return true;
    }

    public void CoreRaisePropertyChanged(string propertyName)
    {
        OnPropertyChanged(propertyName);
    }

    public bool AtomicSet<T>(ref T field, T newValue, out T oldValue, [CallerMemberName] string? propertyName = null) where T : class
    {
        // Swaps the value and captures the previous reference in one step; assigning the same
        // reference returns false and raises no notification.
        oldValue = Interlocked.Exchange(ref field, newValue);

        if (ReferenceEquals(oldValue, newValue))
            return false;

        field = newValue;
        OnPropertyChanged(propertyName);
        return true;
    }

    public void Dispose()
    {
        // The relay-command registry hears of the disposal first, then the derived cleanup runs,
        // then the default cleanup below.
        AllRelayCommands.OnOwnerDisposed(this);

        DisposeManaged();

        if (this is Core.IAsyncDisposable ad)
        {
            // Asynchronous disposal runs on the thread pool and the default cleanup follows it, so
            // in this case Dispose returns before the attached members are disposed.
            Task.Run(async () => { await ad.DisposeAsync(); CoreDispose(); });
        }
        else CoreDispose();

        return;

        void CoreDispose()
        {
            IUIProperty[] ps;
            IProperty[] cp;
            IRelayCommand[] rcs;

            // Each list is copied and cleared under its lock, then its members are disposed
            // outside the lock, so a member's Dispose cannot block on or alter the list being
            // walked.
            lock (_properties)
            {
                ps = _properties.ToArray();
                _properties.Clear();
            }
            foreach (var p in ps)
            {
                p.Dispose();
            }

            lock (_codeProperties)
            {
                cp = _codeProperties.ToArray();
                _codeProperties.Clear();
            }
            foreach (var p in cp)
            {
                p.Dispose();
            }

            // Collections and lists are only forgotten here, not disposed.
            lock (_compatibleCollections)
            {
                _compatibleCollections.Clear();
            }
            lock (_compatibleLists)
            {
                _compatibleLists.Clear();
            }

            lock (_relayCommands)
            {
                rcs = _relayCommands.ToArray();
                _relayCommands.Clear();
            }
            foreach (var rc in rcs)
            {
                rc.Dispose();
            }
        }
    }

    //implementation: called by Dispose() before the default cleanup
    //the default Dispose() will handle UI properties, relay commands, and compatible collections
    protected virtual void DisposeManaged()
    {
    }

    public IUIProperty[] EnumerateAttachedProperties()
    {
        lock (_properties)
        {
            return _properties.ToArray();
        }
    }

    public IProperty[] EnumerateCodeProperties()
    {
        lock (_codeProperties)
        {
            return _codeProperties.ToArray();
        }
    }

    /// <summary>
    /// UI properties come first, then code properties; the result is a new list the caller may
    /// change.
    /// </summary>
    public List<IProperty> EnumerateAllProperties()
    {
        var ret = new List<IProperty>();

        lock (_properties)
        {
            ret.AddRange(_properties);
        }

        lock (_codeProperties)
        {
            ret.AddRange(_codeProperties);
        }

        return ret;
    }

    public void AttachProperty(IUIProperty p)
    {
        lock (_properties)
        {
            _properties.Add(p);
        }
    }

    public void AttachProperty(IProperty p)
    {
        lock (_codeProperties)
        {
            _codeProperties.Add(p);
        }
    }

    public void AttachProperties(params IProperty[] ps)
    {
        lock (_codeProperties)
        {
            _codeProperties.AddRange(ps);
        }
    }

    public void AttachCollection(ICompatibleCollection c)
    {
        lock (_compatibleCollections)
        {
            _compatibleCollections.Add(c);
        }
    }

    public void AttachCollections(params ICompatibleCollection[] cs)
    {
        lock (_compatibleCollections)
        {
            _compatibleCollections.AddRange(cs);
        }
    }

    public void AttachCollection(IManagedList c)
    {
        lock (_compatibleLists)
        {
            _compatibleLists.Add(c);
        }
    }

    public void AttachCollections(params IManagedList[] cs)
    {
        lock (_compatibleLists)
        {
            _compatibleLists.AddRange(cs);
        }
    }

    public ICompatibleCollection[] EnumerateCompatibleCollections()
    {
        lock (_compatibleCollections)
        {
            return _compatibleCollections.ToArray();
        }
    }

    public IManagedList[] EnumerateCompatibleLists()
    {
        lock (_compatibleLists)
        {
            return _compatibleLists.ToArray();
        }
    }

    public bool FullCopyTo(IPropertyChanged dst)
    {
        if (ReferenceEquals(this, dst))
            return false;

        // The non-short-circuit | makes CopyFieldsTo run even when the property copy already
        // reported a change.
        return PropertyChangedExtensions.FullCopyTo(this, dst) | CopyFieldsTo(dst);
    }

    public bool CopyTo(IPropertyChanged dst)
    {
        if (ReferenceEquals(this, dst))
            return false;

        return PropertyChangedExtensions.CopyTo(this, dst) | CopyFieldsTo(dst);
    }

    /// <summary>
    /// Hook for derived classes to copy plain fields; it returns whether anything changed.
    /// </summary>
    protected virtual bool CopyFieldsTo(IPropertyChanged dst) => false;

    public void CopyTo(IPropertyChanged dst, IUIProperty srcP)
    {
        PropertyChangedExtensions.CopyTo(this, dst, srcP);
    }

    public void ComputeHash(ISyncPropertyByType<int> dst)
    {
        PropertyChangedExtensions.ComputeHash(this, dst);
    }

    [JsonIgnore]
    public bool TranslationHook
    {
        get
        {
            // Reading the property registers the object with the translator once; the value
            // returned is the flag after that step, so it reads false.
            if (_translationHook)
            {
                Translator.Instance.Add(this);
                _translationHook = false;
            }
            return _translationHook;
        }
    }

    [JsonIgnore]
    public virtual string UniqueID
    {
        get
        {
            lock (_properties)
            {
                // Joins the type name with the value of each key property, so type X with keys 5
                // and "a" gives "X:5:a"; the order follows the set's enumeration.
                return _properties.Where(p => p.Key).Aggregate(GetType().ToString(), (current, p) => current + ":" + p.Universal?.ToString());
            }
        }
    }

    public void TriggerTranslationHook()
    {
        // Raising TranslationHook makes bindings read it again; the dependent properties are then
        // updated, and this step is skipped when none were ever added.
        OnPropertyChanged(nameof(TranslationHook));
        if (_translationDependent.IsValueCreated)
        {
            foreach (var tip in _translationDependent.Value)
            {
                tip.UpdateSelfAndDependent();
            }
        }
    }

    public void Translate(ISyncProperty p)
    {
        if (_translationHook)
        {
            Translator.Instance.Add(this);
            _translationHook = false;
        }
        // Adding the same property twice keeps both entries, so it is updated twice.
        _translationDependent.Value.Add(p);
    }

    protected UniqueID UID(string s)
    {
        // Interning lets equal names share one string instance.
        return new UniqueID(this, StringInterner.Instance.Intern(s));
    }

    /// <summary>
    /// Named after the member the property is stored in; see UniqueID.
    /// </summary>
    protected UniqueID UID() => new UniqueID(this);

    protected RCCA RCCA() => new RCCA(new UniqueID(this));

    protected RCCA RCCA(string s, bool bypassFullLockScreen = false, bool bypassSoftLockScreen = false, bool reentrant = false, bool skipTAFAction = false)
    {
        return new RCCA(this, StringInterner.Instance.Intern(s), bypassFullLockScreen, bypassSoftLockScreen, reentrant, skipTAFAction);
    }

    //I just like the syntax more
    protected void Assign<T>(out T place, T what) where T : IUIProperty
    {
        place = what;
    }

    public void AttachRelayCommand(IRelayCommand cmd)
    {
        lock (_relayCommands)
        {
            _relayCommands.Add(cmd);
        }
    }

    public List<IRelayCommand> EnumerateAllRelayCommands()
    {
        lock (_relayCommands)
            return _relayCommands.ToList();
    }

    public IRelayCommand? GetRelayCommand(string id)
    {
        // Matches the ordinal name of each command's unique ID; the first match wins, and the
        // result is null if none matches.
        lock (_relayCommands)
            return _relayCommands.FirstOrDefault(rc => string.Equals(rc.Rcca.UniqueID.Name, id, StringComparison.Ordinal));
    }

    [JsonIgnore]
    public bool InContextChange { get; set; }

    [JsonIgnore]
    [XmlIgnore]
    public UIPropertyS<ElementTheme> RequestedTheme => _requestedTheme.Value;

    public virtual bool ProcessKeyDown(VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        return false;
    }

    public virtual bool ProcessKeyUp(VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        return false;
    }
}
