/*
 * Models one configurable field whose effective value can come from three layers: the inherited
 * base Value, a per-work-type override and a per-material override. Assigning either override
 * through its setter also sets or clears the matching bit in ValueOverrideLevel, so that flag set
 * and the override values stay in step. GetValueOverride resolves the layers in priority order.
 * The copy constructor, CopyTo and Reset carry over the display flags as well as the overrides.
 */
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class FieldBase<T> : ConfigObject<T>
{
    protected T _workTypeValue;
    protected T _materialValue;
    protected T _applicationValue;
    /// <summary>
    /// Bit set recording which override layers currently hold a value. The WorkTypeValue and
    /// MaterialValue setters maintain it, and the Has...Overrides properties read it.
    /// </summary>
    private EOverrideLevel _valueOverrideLevel;

    public FieldBase()
    { }

    /// <summary>
    /// The boolean flags are rebuilt as new ConfigObject&lt;bool&gt; instances, so changing the
    /// copy's flags leaves the source untouched. Image is shared by reference. The overrides go
    /// through their setters, so the copy's ValueOverrideLevel is rebuilt from them rather than
    /// copied.
    /// </summary>
    public FieldBase(FieldBase<T> source)
        : base(source)
    {
        Configuration = source.Configuration;

        Image = source.Image;
        Value = source.Value;
        IsAdvanced = new ConfigObject<bool>() { Value = source.IsAdvanced.Value };
        IsMandatory = new ConfigObject<bool>() { Value = source.IsMandatory.Value };
        IsRequiredForUplift = new ConfigObject<bool>() { Value = source.IsRequiredForUplift.Value };
        IsHiddenFromUser = new ConfigObject<bool>() { Value = source.IsHiddenFromUser.Value };
        DentalProjectRenderingRule = source.DentalProjectRenderingRule;
        WorkType = source.WorkType;
        Material = source.Material;
        WorkTypeValue = source.WorkTypeValue;
        MaterialValue = source.MaterialValue;
    }

    [JsonProperty]
    public ConfigObject<string> Image { get; set; } = new();

    [JsonProperty]
    public ConfigObject<bool> IsAdvanced { get; set; } = new ConfigObject<bool>() { Value = false };

    [JsonProperty]
    public ConfigObject<bool> IsMandatory { get; set; } = new ConfigObject<bool>() { Value = false };

    [JsonProperty]
    public ConfigObject<bool> IsRequiredForUplift { get; set; } = new ConfigObject<bool>() { Value = false };
    
    [JsonProperty]
    public ConfigObject<bool> IsHiddenFromUser { get; set; } = new ConfigObject<bool>() { Value = false };

    private string _dentalProjectRenderingRule = string.Empty;
    [JsonProperty]
    public string DentalProjectRenderingRule
    {
        get => _dentalProjectRenderingRule;
        set => Set(ref _dentalProjectRenderingRule, value);
    }

    [JsonIgnore]
    public WorkType WorkType { get; set; }
    [JsonIgnore]
    public Material Material { get; set; }

    [JsonIgnore]
    public virtual T WorkTypeValue
    {
        get => _workTypeValue;
        set
        {
            Set(ref _workTypeValue, value);

            // A non-null override turns its bit on and a null one removes it. The HasFlag guard is
            // needed because XOR on an absent bit would switch it on instead of off.
            if (_workTypeValue != null)
            {
                ValueOverrideLevel |= EOverrideLevel.WorkType;
            }
            else if (ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType))
            {
                ValueOverrideLevel ^= EOverrideLevel.WorkType;
            }
        }
    }

    [JsonIgnore]
    public virtual T MaterialValue
    {
        get => _materialValue;
        set
        {
            Set(ref _materialValue, value);

            // Applies the same rule as WorkTypeValue, but to the Material bit.
            if (_materialValue != null)
            {
                ValueOverrideLevel |= EOverrideLevel.Material;
            }
            else if (ValueOverrideLevel.HasFlag(EOverrideLevel.Material))
            {
                ValueOverrideLevel ^= EOverrideLevel.Material;
            }
        }
    }

    /// <summary>
    /// This value is stored with change notification. It is never consulted by GetValueOverride and
    /// is not tracked in ValueOverrideLevel.
    /// </summary>
    [JsonIgnore]
    public virtual T ApplicationValue
    {
        get => _applicationValue;
        set => Set(ref _applicationValue, value);
    }

    [JsonIgnore]
    public T ValueOverride => GetValueOverride();

    [JsonIgnore]
    public EOverrideLevel ValueOverrideLevel
    {
        get => _valueOverrideLevel;
        set => Set(ref _valueOverrideLevel, value);
    }

    [JsonIgnore]
    public virtual bool HasValueWorkTypeOverrides => ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType);

    [JsonIgnore]
    public virtual bool HasValueMaterialOverrides => ValueOverrideLevel.HasFlag(EOverrideLevel.Material);

    [JsonIgnore]
    public Configuration Configuration { get; set; }

    /// <summary>
    /// Base fields report no application overrides; derived classes may return something else.
    /// </summary>
    [JsonIgnore]
    public virtual bool HasApplicationOverrides => false;

    public virtual void ResetWorkTypeOverrides()
    {
        // For a reference T, the setter has already dropped the bit. The check below still clears
        // it when default(T) is not null, because in that case the setter has just set it.
        WorkTypeValue = default;

        if (ValueOverrideLevel.HasFlag(EOverrideLevel.WorkType))
        {
            ValueOverrideLevel ^= EOverrideLevel.WorkType;
        }
    }

    public virtual void ResetMaterialOverrides()
    {
        MaterialValue = default;

        if (ValueOverrideLevel.HasFlag(EOverrideLevel.Material))
        {
            ValueOverrideLevel ^= EOverrideLevel.Material;
        }
    }

    /// <summary>
    /// The material override beats the work-type override, which beats the base value. For example,
    /// with Value 2, WorkTypeValue 3 and MaterialValue null, the result is 3; setting MaterialValue
    /// to 5 makes it 5. Only null counts as "not set".
    /// </summary>
    public T GetValueOverride()
    {
        if (MaterialValue != null)
        {
            return MaterialValue;
        }

        if (WorkTypeValue != null)
        {
            return WorkTypeValue;
        }

        return Value;
    }

    /// <summary>
    /// Writes the flag values into the destination's existing flag objects instead of replacing
    /// them, but hands over the same Image object. MaterialValue and WorkTypeValue are assigned
    /// through their setters, so the destination's override bits follow.
    /// </summary>
    public override void CopyTo(ConfigObject<T> destination)
    {
        base.CopyTo(destination);

        if (destination is FieldBase<T> fieldBase)
        {
            fieldBase.Configuration = Configuration;
            fieldBase.Image = Image;
            fieldBase.IsAdvanced.Value = IsAdvanced.Value;
            fieldBase.IsMandatory.Value = IsMandatory.Value;
            fieldBase.IsRequiredForUplift.Value = IsRequiredForUplift.Value;
            fieldBase.IsHiddenFromUser.Value = IsHiddenFromUser.Value;
            fieldBase.MaterialValue = MaterialValue;
            fieldBase.WorkTypeValue = WorkTypeValue;
            fieldBase.DentalProjectRenderingRule = DentalProjectRenderingRule;
        }
    }

    public override void Reset()
    {
        base.Reset();

        Image.Reset();
        IsAdvanced.Reset();
        IsMandatory.Reset();
        IsRequiredForUplift.Reset();
        IsHiddenFromUser.Reset();
        // The overrides are cleared through their setters so that their ValueOverrideLevel bits
        // are updated as well.
        DentalProjectRenderingRule = null;
        WorkTypeValue = default;
        MaterialValue = default;
    }
}
