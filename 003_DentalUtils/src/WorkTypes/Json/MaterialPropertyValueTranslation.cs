using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

/// <summary>
/// Holds one translated text as a language, a key and a value; each starts as an empty string and
/// changes raise no notification.
/// </summary>
public class MaterialPropertyValueTranslation
{
    private string _language = string.Empty;
    private string _key = string.Empty;
    private string _value = string.Empty;

    [JsonProperty]
    public string Language
    {
        get => _language;
        set => _language = value;
    }

    [JsonProperty]
    public string Key
    {
        get => _key;
        set => _key = value;
    }

    [JsonProperty]
    public string Value
    {
        get => _value;
        set => _value = value;
    }
}
