/*
 * Holds one named, typed setting with a fixed default, pushes each change to an optional attached
 * sync or async property, raises sync and async change events, and records non-default values in
 * the shared ChangesCapture instance. Setting Value starts SetValueAsync on a background task,
 * while SetValueAsync can be awaited; both validate first and act only when the value really
 * changes. While Hold is on, changes still update Value but are not recorded; turning Hold off
 * fires events and records only if Value moved since the hold began. Save and Restore round-trip a
 * name="value" text form.
 */
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.TestAutomation;

namespace Dental.Utils.Parameters;

public class ValueParameter<T> : PropertyChangedBase, IValueParameter
{
    public static readonly EqualityComparer<T> DefaultComparer = EqualityComparer<T>.Default;

    /// <summary>
    /// Taken from the constructor's value; IsDefault, ResetToDefaultAsync and Save compare against
    /// it.
    /// </summary>
    private readonly T _defaultValue;
    private readonly AsyncEventHandler<IValueParameter> _valueChangedAsync = new();

    private string? _displayName;
    private bool _hasError;
    private bool _hold;
    private String _name;
    private T _value;
    private string _unit = string.Empty;
    private bool _holdFeature = true;
    /// <summary>
    /// Tracks the last value set while not held, so HoldSetterAsync can tell whether anything
    /// changed during the hold.
    /// </summary>
    private T _holdValue = default!;
    private bool _locked;
    /// <summary>
    /// Set by code-originated changes and cleared by the first IsChangeFromCode call that reads it.
    /// </summary>
    private bool _fromCode;
    private bool _fromCodeAuto;
    private ISyncPropertyByType<T>? _attachedPropertySync;
    private IAsyncPropertyByType<T>? _attachedPropertyAsync;

    protected bool ExtHold => _hold;

    public ValueParameter(string name, T value)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        _name = name;
        ComputeDisplayName();

        _value = value;
        _defaultValue = value;

        // Paired with the Unregister calls in the Name setter and DisposeManaged.
        ChangesCapture.Instance.Register(this);
    }

    public virtual bool IsDefault => ValueParameter<T>.DefaultComparer.Equals(Value, _defaultValue);

    public T Value
    {
        get => _value;
        // The setter returns before the change is applied, so reading Value right after it may
        // still give the old value; the change counts as not from code and calls back.
        set => Task.Run(() => SetValueAsync(value, false, true));
    }

    public Task SetValueAsync(T value, bool callCallback = true) =>
        SetValueAsync(value, true, callCallback);

    protected async Task SetValueAsync(T value, bool isChangeFromCode, bool callCallback)
    {
        // ValidateValue may replace the value before any comparison; by default it returns it
        // unchanged.
        value = ValidateValue(value);

        HasError = false;

        if (!_hold)
        {
            _holdValue = value;
        }

        // Set returns false for an equal value, so setting the current value raises nothing, syncs
        // nothing and records nothing.
        if (Set(ref _value, value))
        {
            AfterValueSetter();

            if (isChangeFromCode)
            {
                _fromCode = true;
            }

            // Sync object
            _attachedPropertySync?.Set(value, enforce: true, fromCode: false);

            // Async object
            if (_attachedPropertyAsync is { } asyncRef)
            {
                await asyncRef.SetAsync(value, enforce: true, fromCode: false)
                    .ConfigureAwait(false);
            }

            if (callCallback)
            {
                await OnValueChangedAsync().ConfigureAwait(false);
            }
            else
            {
                // AfterSetter runs on both paths, because OnValueChangedAsync also calls it first.
                AfterSetter();
            }

            // Changes made while held are recorded later, by HoldSetterAsync when Hold turns off.
            if (callCallback && !_hold)
            {
                ChangesCapture.Instance.AddVP(Name, Save());
            }
        }
    }

    public string Unit { get => _unit; set => Set(ref _unit, value); }

    public T DefaultValue => _defaultValue;

    public bool HasError
    {
        get => _hasError;
        set => Set(ref _hasError, value);
    }

    public bool Equals(IValueParameter? other) =>
        string.Equals(Name, other!.Name, StringComparison.OrdinalIgnoreCase);

    public virtual Task ResetToDefaultAsync(bool callCallback = true) =>
        SetValueAsync(_defaultValue, true, callCallback);

    public void Lock() => _locked = true;

    public void Unlock() => _locked = false;

    /// <summary>
    /// Example: with Name "gain" and a non-default value 5 this gives "\r\ngain=\"5\""; at the
    /// default it gives an empty string.
    /// </summary>
    public virtual string Save() =>
        IsDefault ? string.Empty : $"\r\n{Name}=\"{ConvertToString(Value)}\"";

    private bool TryGetValue(string text, out T value)
    {
        // Example: gain="5" splits to ["gain","5"] and parses 5 only if the key matches Name
        // ignoring case; a bare 5 gives one part and parses regardless of name; anything else
        // fails.
        string[] keyValue = text.Split(['=', '"'], StringSplitOptions.RemoveEmptyEntries);

        switch (keyValue.Length)
        {
            case 1:
                value = ConvertFromString(keyValue[0]);
                return true;
            case 2 when Name.Equals(keyValue[0], StringComparison.OrdinalIgnoreCase):
                value = ConvertFromString(keyValue[1]);
                return true;
            default:
                value = default!;
                return false;
        }
    }

    public virtual bool Restore(string text)
    {
        // Restore goes through the Value setter, so it returns before the value is applied;
        // RestoreAsync awaits a code-originated change instead.
        bool res = TryGetValue(text, out T val);
        if (!res)
        {
            return false;
        }

        if (!ValueParameter<T>.DefaultComparer.Equals(Value, val))
        {
            Value = val;
        }

        return true;
    }

    public virtual async Task<bool> RestoreAsync(string text)
    {
        bool res = TryGetValue(text, out T val);
        if (!res)
        {
            return false;
        }

        if (!ValueParameter<T>.DefaultComparer.Equals(Value, val))
        {
            await SetValueAsync(val).ConfigureAwait(false);
        }

        return true;
    }

    public String Name
    {
        // Only the getter lowercases; _name keeps its case so ComputeDisplayName can split words
        // on capitals.
        get => _name.ToLowerInvariant();
        set
        {
            // The instance is unregistered before _name changes and registered again after it,
            // since GetHashCode is computed from _name.
            ChangesCapture.Instance.Unregister(this);

            Set(ref _name, value);
            ComputeDisplayName();

            ChangesCapture.Instance.Register(this);
        }
    }

    public string? DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    public event EventHandler<IValueParameter>? ValueChanged;

    public AsyncEventHandler<IValueParameter> ValueChangedAsync => _valueChangedAsync;

    public string? StringValue => Value!.ToString();

    public string NeutralStringValue => ConvertToString(Value);

    public bool Hold
    {
        get => _hold;
        set
        {
            // Only a real toggle reaches HoldSetterAsync, which runs without being awaited.
            if (!Set(ref _hold, value))
            {
                return;
            }

            AsyncTasks.FireAndForget(HoldSetterAsync(value));
        }
    }

    public int CompareTo(IValueParameter? other)
    {
        // Sorts by Priority first, then by DisplayName ignoring case.
        int comparedPriority = Priority.CompareTo(other!.Priority);
        if (comparedPriority == 0)
        {
            return string.Compare(
                DisplayName,
                other.DisplayName,
                StringComparison.OrdinalIgnoreCase);
        }

        return comparedPriority;
    }

    public int Priority { get; set; }

    public bool HoldFeature { get => _holdFeature; set => _holdFeature = value; }

    protected virtual string ConvertToString(T v) =>
        v!.ToString()!;

    /// <summary>
    /// Convert.ChangeType throws when the text cannot be converted to T, so TryGetValue can throw
    /// rather than return false.
    /// </summary>
    protected virtual T ConvertFromString(string v) => (T)Convert.ChangeType(v, typeof(T));

    protected virtual void AfterSetter()
    {
    }

    public Task TriggerValueChangedAsync() => OnValueChangedAsync();

    protected async Task OnValueChangedAsync()
    {
        // AfterSetter runs even when locked; Lock only suppresses the two events.
        AfterSetter();

        if (_locked)
        {
            return;
        }

        // Trigger an event for non-async environment.
        ValueChanged?.Invoke(this, this);
        // The sync event fires first, then async handlers are awaited.
        await _valueChangedAsync.InvokeAsync(this).ConfigureAwait(false);
    }

    private void ComputeDisplayName()
    {
        if (string.IsNullOrEmpty(_name))
        {
            DisplayName = string.Empty;
            return;
        }

        // strings starting with '@' are resource IDs
        if (_name.StartsWith("@", StringComparison.OrdinalIgnoreCase))
        {
            // A leading '@' marks a resource ID; the rest of the name is looked up.
            DisplayName = Resources.GetString(_name[1..]);
            return;
        }

        // if a display name already contains a space either a string resource or is built on full names
        // so just set display name to itself
        if (_name.Contains(' '))
        {
            DisplayName = _name;
            return;
        }

        // Strings in the form of 'AbcdEfg'
        string[] s = Regex.Matches(_name, @"(^[a-z]+|[A-Z]+(?![a-z])|[A-Z][a-z]+)").OfType<Match>()
            .Select(m => m.Value)
            .ToArray();

        // Construct a pretty string from variable name
        StringBuilder sb = new();
        bool first = true;
        foreach (string str in s)
        {
            // Example: "maxHVValue" yields "max", "HV", "Value" and becomes "Max HV value";
            // all-caps parts keep first true, so "HVGain" becomes "HV Gain".
            if (str == str.ToUpperInvariant())
            {
                sb.Append(str);
            }
            else
            {
                // make all capital letters after 1st ones lower case
                string sLower = str.ToLowerInvariant();
                if (first)
                {
                    sLower = char.ToUpper(sLower[0]) + sLower[1..];
                }

                sb.Append(sLower);
                first = false;
            }

            sb.Append(' ');
        }

        // A name with no matching letters leaves sb empty, giving an empty DisplayName.
        if (sb.Length > 0)
        {
            sb.Length--; // remove last ' '
        }

        DisplayName = sb.ToString();
    }

    protected virtual T ValidateValue(T val) => val;

    public virtual void ResendEvents()
    {
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(DisplayName));
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((ValueParameter<T>)obj);
    }

    /// <summary>
    /// Hashes _name ignoring case, matching the case-insensitive name comparison in Equals.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(_name);

    /// <summary>
    /// object.Equals handles nulls, then the override requires the same runtime type before
    /// comparing names.
    /// </summary>
    public static bool operator ==(ValueParameter<T> myItem1, IValueParameter myItem2) =>
        Equals(myItem1, myItem2);

    public static bool operator !=(ValueParameter<T> myItem1, IValueParameter myItem2) =>
        !(myItem1 == myItem2);

    protected virtual async Task HoldSetterAsync(bool hold)
    {
        if (hold)
        {
            return;
        }

        // Nothing happens if Value equals the value held when the hold began.
        if (HoldSetterValueCondition())
        {
            return;
        }

        // _holdValue is updated even when HoldFeature is off, so later hold-offs compare against
        // the current value.
        HoldSetterValueAddon();

        if (!_holdFeature)
        {
            return;
        }

        await OnValueChangedAsync().ConfigureAwait(false);
        ChangesCapture.Instance.AddVP(Name, Save());
    }

    protected bool HoldSetterValueCondition() =>
        ValueParameter<T>.DefaultComparer.Equals(Value, _holdValue);

    protected void HoldSetterValueAddon() => _holdValue = Value;

    /// <summary>
    /// Read-once flag: a true result clears it, so a second call returns false until the next code
    /// change.
    /// </summary>
    public bool IsChangeFromCode()
    {
        if (!_fromCode)
        {
            return false;
        }

        _fromCode = false;
        return true;
    }

    public bool IsChangeFromCodeAuto()
    {
        if (!_fromCodeAuto)
        {
            return false;
        }

        _fromCodeAuto = false;
        return true;
    }

    /// <summary>
    /// This is the only place in this class that sets the flag read by IsChangeFromCodeAuto.
    /// </summary>
    public void MarkAsAuto() => _fromCodeAuto = true;

    /// <summary>
    /// Runs the hold-off processing without changing _hold or raising a Hold property change.
    /// </summary>
    public Task HoldOffAsync() => HoldSetterAsync(false);

    public void AttachToProperty(ISyncPropertyByType<T> p)
    {
        _attachedPropertySync = p;
        // The attached property takes the current value at once.
        _attachedPropertySync.Set(Value, enforce: true, fromCode: false);
    }

    public void AttachToProperty(IAsyncPropertyByType<T> p)
    {
        _attachedPropertyAsync = p;

        // Trigger an async
        _ = Task.Run(async () =>
        {
            await _attachedPropertyAsync.SetAsync(
                    Value,
                    enforce: true,
                    fromCode: false)
                .ConfigureAwait(false);
        });
    }

    protected virtual void AfterValueSetter()
    {
    }

    protected override void DisposeManaged()
    {
        // Keeps ChangesCapture from holding a disposed instance.
        ChangesCapture.Instance.Unregister(this);
        base.DisposeManaged();
    }
}
