/*
 * Represents a named group attribute with a hidden flag and a serialized output-format string. It
 * is displayed through its multilingual display name.
 */
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class GroupAttribute : ConfigObject<string>
{
    private bool _isHidden;
    private string _outputFormats = string.Empty;

    public GroupAttribute()
    { }

    /// <summary>
    /// Only OutputFormats is copied here; CopyTo additionally carries IsHidden.
    /// </summary>
    public GroupAttribute(GroupAttribute source)
        : base(source)
    {
        OutputFormats = source.OutputFormats;
    }

    /// <summary>
    /// An attribute counts as saveable only once it has a non-empty ShortName.
    /// </summary>
    public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

    public bool IsHidden
    {
        get => _isHidden;
        set => Set(ref _isHidden, value);
    }

    [JsonProperty]
    public virtual string OutputFormats
    {
        get => _outputFormats;
        set => Set(ref _outputFormats, value);
    }

    public override void CopyTo(ConfigObject<string> destination)
    {
        base.CopyTo(destination);

        if (destination is GroupAttribute groupAttribute)
        {
            groupAttribute.IsHidden = IsHidden;
            groupAttribute.OutputFormats = OutputFormats;
        }
    }

    public override void Reset()
    {
        // The backing field is cleared directly, so no change notification is raised for
        // OutputFormats before the base reset runs.
        _outputFormats = string.Empty;

        base.Reset();
    }

    public override string ToString()
    {
        return DisplayNameMUL;
    }
}
