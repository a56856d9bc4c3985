/*
 * Groups a work type's field definitions into five typed lists that Json.NET reads and writes as
 * separate properties. It offers one way to list the ids across all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class Fields
{
    private List<BooleanField> _booleanFields = new();
    private List<TextField> _textFields = new();
    private List<NumericField> _numericFields = new();
    private List<NumericEnumerativeField> _numericEnumerativeField = new();
    private List<ProfileField> _profileFields = new();

    [JsonProperty]
    public List<BooleanField> BooleanFields
    {
        get => _booleanFields;
        set => _booleanFields = value;
    }

    [JsonProperty]
    public List<TextField> TextFields
    {
        get => _textFields;
        set => _textFields = value;
    }

    [JsonProperty]
    public List<NumericField> NumericFields
    {
        get => _numericFields;
        set => _numericFields = value;
    }

    [JsonProperty]
    public List<NumericEnumerativeField> NumericEnumerativeFields
    {
        get => _numericEnumerativeField;
        set => _numericEnumerativeField = value;
    }

    [JsonProperty]
    public List<ProfileField> ProfileFields
    {
        get => _profileFields;
        set => _profileFields = value;
    }

    /// <summary>
    /// Concatenates the ids in a fixed order: boolean, text, numeric, numeric-enumerative, then
    /// profile fields. Duplicates are kept, and an empty result means every list is empty.
    /// </summary>
    public List<Guid> GetAllFieldIds()
    {
        var ids = new List<Guid>();

        ids.AddRange(BooleanFields.Select(x => x.Id));
        ids.AddRange(TextFields.Select(x => x.Id));
        ids.AddRange(NumericFields.Select(x => x.Id));
        ids.AddRange(NumericEnumerativeFields.Select(x => x.Id));
        ids.AddRange(ProfileFields.Select(x => x.Id));

        return ids;
    }
}
