/*
 * Links a material to one material property by id, and stores the values, categories and
 * translations that apply to that pairing. Material.MaterialProperties combines these links with
 * the property definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class Material2Property : ConfigObject<string>
{
    private Guid _materialPropertyId = Guid.Empty;
    private List<string> _propertyValues = new();
    private List<MaterialPropertyValuesCategory> _propertyValueCategories = new();
    private List<MaterialPropertyValueTranslation> _propertyValueTranslations = new();

    /// <summary>
    /// New links start with a placeholder short name and display name.
    /// </summary>
    public Material2Property()
    {
        ShortName = "DefaultValue";     
        DisplayName = "Default value";
    }

    /// <summary>
    /// Values are copied into this instance's own list and categories are cloned individually.
    /// Translations are not copied here, so the new link starts with an empty translation list.
    /// </summary>
    public Material2Property(Material2Property source)
        : base(source)
    {
        MaterialPropertyId = source.MaterialPropertyId;
        PropertyValues.AddRange(source.PropertyValues);
        PropertyValueCategories.AddRange(source.PropertyValueCategories.Select(x => new MaterialPropertyValuesCategory(x)));
    }

    public Guid MaterialPropertyId
    {
        get => _materialPropertyId;
        set => _materialPropertyId = value;
    }

    [JsonProperty]
    public List<string> PropertyValues
    {
        get => _propertyValues;
        set => _propertyValues = value;
    }

    [JsonProperty]
    public List<MaterialPropertyValuesCategory> PropertyValueCategories
    {
        get => _propertyValueCategories;
        // This setter and the translations setter notify through Set, whereas PropertyValues and
        // MaterialPropertyId assign their fields directly.
        set => Set(ref _propertyValueCategories, value);
    }

    [JsonProperty]
    public List<MaterialPropertyValueTranslation> PropertyValueTranslations
    {
        get => _propertyValueTranslations;
        set => Set(ref _propertyValueTranslations , value);
    }
}
