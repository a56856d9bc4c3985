/*
 * Shared base for UI properties: it stores the value, through the owning view model when there is
 * one, notifies listeners and records user edits for replay. A set goes from Value or SetCore into
 * DefaultSetter, which validates, skips equal values unless enforced, writes the field, captures
 * non-code changes as encoded strings and raises the changed event; SetCore then runs the
 * callbacks. InternalSetFromAutomation runs the reverse path, decoding a captured string and
 * setting it like a UI edit. Each instance registers with ChangesCapture on construction and
 * unregisters on dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.TestAutomation;

namespace Dental.Utils.MVVM.ManagedProperties;

[DebuggerDisplay("Value: {Value}")]
public abstract class UIPropertyBase<T> : PropertyBase<T>, IUIPropertyByType<T>, IUIProperty, IProperty, IDisposable, IPropertyByType<T>, IHasUniqueID
{
    /// <summary>
    /// A name that starts with this prefix, in any letter case, also raises PropertyChanged under
    /// the name with the prefix removed; for example Ex__Width also notifies Width.
    /// </summary>
    public const string AutoExposePrefix = "Ex__";

    private readonly string? _undecoratedName;
    private readonly UniqueID _uniqueID;
    /// <summary>
    /// Must be non-null for any property that is set or encoded, since DerivedSideEffect,
    /// GetCallback, Encode and Decode dereference it with no check.
    /// </summary>
    private readonly UIPropertyCA<T>? _syncCtorArgs;

    protected UIPropertyBase(UniqueID uniqueID, UIPropertyCA<T>? syncCtorArgs, Validator? customValidator, bool overridden)
        : base(syncCtorArgs!, customValidator, true)
    {
        _syncCtorArgs = syncCtorArgs;
        _uniqueID = uniqueID;
        IsUI = true;

        var name = _uniqueID.Name;
        var comparison = StringComparison.OrdinalIgnoreCase;
        
        if (!string.IsNullOrEmpty(name) && name.StartsWith(AutoExposePrefix, comparison))
        {
            _undecoratedName = name.Replace(AutoExposePrefix, string.Empty, comparison);
        }
        else
        {
            _undecoratedName = null;
        }

        _uniqueID.Owner?.AttachProperty(this);
        Initialize(overridden);

        PlatformDependentCtor();
    }

    private void PlatformDependentCtor()
    {
        ChangesCapture.Instance.Register(this);
    }
    
    /// <summary>
    /// Assigning Value, as a binding does, goes through SetInternal with fromCode false, so it
    /// counts as a UI edit and may be captured.
    /// </summary>
    public T? Value
    {
        get => _value;
        set => SetInternal(value);
    }

    public ObservableCollection<T>? Values
        => _syncCtorArgs?.IndexedOn?.UI;
    public IPropertyChanged? Owner => _uniqueID?.Owner;
    public string UniqueID => _uniqueID.Value;

    public override void CallChangedEvent()
    {
        DerivedSideEffect();
        base.CallChangedEvent();
    }

    /// <summary>
    /// Runs the args' side effect for this ID first, then raises PropertyChanged on the owner under
    /// the undecorated name, for prefixed names only.
    /// </summary>
    private void DerivedSideEffect()
    {
        _syncCtorArgs!.DerivedSideEffect(_uniqueID);
        
        if (string.IsNullOrEmpty(_undecoratedName))
        {
            return;
        }
        Owner?.CoreRaisePropertyChanged(_undecoratedName);
    }
    
    [Obsolete("Callers of this method have a hack!")]
    public override void SetAsDefault(T value)
    {
        base.SetAsDefault(value);
        _uniqueID.Owner?.CoreRaisePropertyChanged(PropertyName);
    }

    public override void GetCallback(bool enforce, bool callCallback, bool fromCode)
    {
        base.GetCallback(enforce, callCallback, fromCode);
        _syncCtorArgs!.GetCallback(enforce, callCallback, fromCode, this);
    }

    protected override void SetInternal(T value)
        => SetCore(value, false, true, false);

    /// <summary>
    /// The sense is inverted: DefaultSetter returns true when the value was left unchanged, so
    /// SetCore then returns false and skips the callbacks. The changed event fires inside
    /// DefaultSetter, before GetCallback runs the callbacks.
    /// </summary>
    protected bool SetCore(T? value, bool enforce, bool callCallback, bool fromCode)
    {
        if (DefaultSetter(value, enforce, fromCode))
        {
            return false;
        }

        GetCallback(enforce, callCallback, fromCode);
        return true;
    }
    
    /// <summary>
    /// Validation runs before the comparison, so a value that validates to the current one counts
    /// as unchanged unless enforce is set. _previous keeps the old value, and with an owner the
    /// write goes through its Set under the property name.
    /// </summary>
    protected override bool DefaultSetter(T? value, bool enforce, bool fromCode)
    {
        var beforeModification = value;
        value = Validate(value);
        
        if (!enforce && Comparator!(_value, value))
        {
            FixUWPValue(beforeModification);
            return true;
        }

        if (Trace)
        {
            TraceStatement(value!);
        }

        _previous = _value;
        
        if (_uniqueID.Owner is null)
        {
            _value = value;
        }
        else
        {
            _uniqueID.Owner.Set(ref _value, value, PropertyName!);
        }

        if (!fromCode)
        {
            Capture(value!);
        }
        
        AfterMutatingValue();
        FixUWPValue(beforeModification);
        
        CallChangedEvent();
        return false;
    }

    /// <summary>
    /// Nothing is recorded for auto-computed or non-UI properties, under the test automation
    /// framework, or while collection is off; a value that fails to encode is dropped without a
    /// report.
    /// </summary>
    private void Capture(T value)
    {
        if (AutoComputed || !IsUI || IsTestAutomationFramework || !ChangesCapture.Instance.Collect!.Value)
        {
            return;
        }
        
        Encode(value, out var success, out var s);
                
        if (success)
        {
            ChangesCapture.Instance.AddUIPropertyChangeEvent(UniqueID, s!);
        }
    }

    /// <summary>
    /// Also runs when the set was skipped as unchanged. Example: if validation turns an int 120
    /// into 100, the comparison fails and the owner re-raises the property, so the view reads back
    /// 100.
    /// </summary>
    private void FixUWPValue(T? beforeValidation)
    {
        if (AutoComputed)
        {
            return;
        }
        
        // This setter is generic, so ValidateGeneric is not notified of the validation.
        // We manually call. If there are two validation side-effects, the first would coerce the value as int, and the second would coerce it as uint.
        // OneWayToSource would send the coerced value as uint to the property, which was valid before, but invalid now.
        if (beforeValidation is int && !Comparator!(beforeValidation, _value))
        {
            _uniqueID.Owner?.CoreRaisePropertyChanged(PropertyName);
        }
    }
    
    protected override void DisposeManaged()
    {
        PlatformDependentDtor();
        base.DisposeManaged();
    }

    private void PlatformDependentDtor()
    {
        ChangesCapture.Instance.Unregister(this);
    }

    /// <summary>
    /// Re-raises the changed event without touching the value; UIAutoCompute.Update reaches this
    /// method through its target.
    /// </summary>
    public void UpdateSelfAndDependent()
    {
        CallChangedEvent();
    }

    public string PropertyName => _uniqueID.Name;

    UniqueID IHasUniqueID.UniqueID => _uniqueID;

    public override string? ToString()
        => _value?.ToString();

    protected override void TraceStatement(T value)
    {
        LogStacktrace($"Traced property '{_uniqueID.Name}' is set to '{value}'");
    }

    protected override void WarnOfBadCast(object? newValue)
    {
        LogMessage($"Error at assigning properties: '{_uniqueID.Name}'='{_value}' ({typeof(T)}) does not accept '{newValue ?? "NULL"}' ({newValue?.GetType().ToString() ?? "NULL"})");
    }

    /// <summary>
    /// An IndexedOn list takes precedence and encodes by index; otherwise a registered lossless
    /// codec is used, and with neither the value cannot be captured. Decode follows the same order,
    /// so a captured string restores the same value.
    /// </summary>
    protected virtual void Encode(T input, out bool success, out string? output)
    {
        if (_syncCtorArgs!.IndexedOn is not null)
        {
            output = _syncCtorArgs.IndexedOn.TypedIndexOf(input);
            success = true;
            return;
        }
        
        var codec = LosslessStringification.Instance.GetCodec<T>();

        if (codec is not null)
        {
            output = codec.Convert(input);
            success = true;
            return;
        }
        
        output = null;
        success = false;
    }
    
    protected virtual void Decode(string input, out bool success, out T? output)
    {
        if (_syncCtorArgs!.IndexedOn is not null)
        {
            output = _syncCtorArgs.IndexedOn.TypedObjectOf(input);
            success = true;
            return;
        }
        
        var codec = LosslessStringification.Instance.GetCodec<T>();

        if (codec is not null)
        {
            output = codec.ConvertBack(input);
            success = true;
            return;
        }
        
        output = default;
        success = false;
    }

    /// <summary>
    /// Sets with fromCode false, as for a UI edit; a decode failure is reported as an error, and a
    /// set that changes nothing is reported as info.
    /// </summary>
    protected void InternalSetFromAutomation(string s)
    {
        Decode(s, out var success, out var value);

        var cc = ChangesCapture.Instance;
        
        if (!success)
        {
            cc.ReportError($"Failed to decode '{s}'");
            return;
        }

        if (!SetCore(value, false, true, false))
        {
            cc.ReportInfo($"Property '{UniqueID}' already has the target value '{value}'");
        }
    }

    public delegate Task BadOnChanged(bool enforce, UIPropertyBase<T> self);
    public delegate void OnChanged(bool enforce, UIPropertyBase<T> self);

    public delegate Task BadOnChangedEx(bool enforce, bool fromCode, UIPropertyBase<T> self);
    public delegate void OnChangedEx(bool enforce, bool fromCode, UIPropertyBase<T> self);
}
