/*
 * Defines a material property with four serialized boolean flags. Its value lists are not
 * serialized: Material.MaterialProperties fills them from the material's Material2Property link.
 * AllChoices flattens loose values and categorized values into one list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class MaterialProperty : ConfigObject<string>
{
    private List<string> _propertyValues = new();
    private List<MaterialPropertyValuesCategory> _propertyValueCategories = new();
    private List<MaterialPropertyValueTranslation> _propertyValueTranslations = new();

    public MaterialProperty()
    { }

    /// <summary>
    /// HiddenFromUser is copied here and in CopyTo.
    /// </summary>
    public MaterialProperty(MaterialProperty source)
        : base(source)
    {
        // Each flag gets a new ConfigObject<bool> holding the source's value, so the copy and the
        // source never share flag objects. Values, categories and translations are not copied by
        // this constructor.
        IsProfile = new ConfigObject<bool>() { Value = source.IsProfile.Value };
        IsMandatory = new ConfigObject<bool>() { Value = source.IsMandatory.Value };
        IsRequiredForUplift = new ConfigObject<bool>() { Value = source.IsRequiredForUplift.Value };
        HiddenFromUser = new ConfigObject<bool>() { Value = source.HiddenFromUser.Value };
    }

    [JsonProperty]
    public ConfigObject<bool> IsProfile { get; set; } = new ConfigObject<bool>() { Value = false };

    [JsonProperty]
    public ConfigObject<bool> IsMandatory { get; set; } = new ConfigObject<bool>() { Value = false };

    [JsonProperty]
    public ConfigObject<bool> IsRequiredForUplift { get; set; } = new ConfigObject<bool>() { Value = false };

    [JsonProperty]
    public ConfigObject<bool> HiddenFromUser { get; set; } = new ConfigObject<bool>() { Value = false };

    /// <summary>
    /// A property is saveable only once it has a non-empty ShortName.
    /// </summary>
    [JsonIgnore]
    public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

    [JsonIgnore]
    public List<string> PropertyValues
    {
        get => _propertyValues;
        set => _propertyValues = value;
    }

    [JsonIgnore]
    public List<MaterialPropertyValuesCategory> PropertyValueCategories
    {
        get => _propertyValueCategories;
        set => _propertyValueCategories = value;
    }

    [JsonIgnore]
    public Configuration Configuration { get; set; }

    [JsonIgnore]
    public List<string> AllChoices
    {
        get
        {
            // Builds a new list on each read: the loose values first, then each category's values
            // in category order. For example, loose ["A"] plus categories ["B","C"] and ["D"] give
            // ["A","B","C","D"]. Duplicates are kept.
            List<string> choices = new();
            choices.AddRange(PropertyValues);
            foreach(var category in PropertyValueCategories)
            {
                choices.AddRange(category.Values);
            }
            return choices;
        }
    }

    [JsonIgnore]
    public List<MaterialPropertyValueTranslation> PropertyValueTranslations
    {
        get => _propertyValueTranslations;
        set => Set(ref _propertyValueTranslations, value);
    }

    public override void CopyTo(ConfigObject<string> destination)
    {
        base.CopyTo(destination);

        // A destination of any other ConfigObject<string> type receives only the base fields.
        if (destination is not MaterialProperty materialProperty)
        {
            return;
        }

        // Flag values are written into the destination's existing flag objects instead of
        // replacing them.
        materialProperty.IsProfile.Value = IsProfile.Value;
        materialProperty.IsMandatory.Value = IsMandatory.Value;
        materialProperty.IsRequiredForUplift.Value = IsRequiredForUplift.Value;
        materialProperty.HiddenFromUser.Value = HiddenFromUser.Value;
    }
}
