/*
 * Represents a named category of material property values, and can raise a change notification for
 * Values after the list has been edited in place.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class MaterialPropertyValuesCategory : ConfigObject<string>
{
    private List<string> _values = new();

    public MaterialPropertyValuesCategory()
    {        
    }

    public MaterialPropertyValuesCategory(MaterialPropertyValuesCategory source)
        : base(source)
    {
        // Copies the values into this instance's own list, so later edits do not affect the
        // source.
        Values.AddRange(source.Values);
    }

    [JsonProperty]
    public List<string> Values
    {
        get => _values;
        set => Set(ref _values, value);
    }

    /// <summary>
    /// Edits made directly on the Values list bypass the setter, so callers invoke this afterwards
    /// to raise the change notification for Values.
    /// </summary>
    public void InvalidateValues()
    {
        CoreRaisePropertyChanged(nameof(Values));
    }

    public override string ToString()
    {
        return ShortName;
    }
}
