/*
 * Models one dental treatment: a work type, a material, their configuration, a milling axis, an
 * abutment type, and five lists of parameter values. CreateTreatment looks up the work type and
 * material by short name in a loaded configuration, checks the cam type and abutment type against
 * the material, and fills the lists with configured defaults. The Set methods rebuild one list
 * from saved JSON entries and keep only entries whose short name matches a configured field. They
 * read WorkType, Material and WorkTypeConfig, so those must be assigned first. The Is...Default
 * methods compare a value with the field's configured original default.
 */
using Dental.Utils.Models;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.Core;
public class Treatment
{
    /// <summary>
    /// Every new instance gets a fresh Guid, but the copy constructor overwrites it, so a copy
    /// keeps the source's identity.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// The private setters mean these lists are replaced as a whole by the Set methods, or filled
    /// in place by CreateTreatment.
    /// </summary>
    public List<DentalBooleanField> BooleanParameters { get; private set; } = new();
    public List<DentalNumericField> NumericParameters { get; private set; } = new();
    public List<DentalNumericEnumerativeField> NumericEnumerativeParameters { get; private set; } = new();
    public List<DentalTextField> TextParameters { get; private set; } = new();
    public List<DentalMaterialProperty> MaterialProperties { get; private set; } = new();
    public Treatment()
    {
    }

    /// <summary>
    /// ToList gives the copy its own list instances, so adding or removing entries does not touch
    /// the source, but the entries themselves are shared. WorkType and Material go through their
    /// own copy constructors, and WorkTypeConfig is shared by reference.
    /// </summary>
    public Treatment(Treatment treatment) : this()
    {
        Id = treatment.Id;
        WorkTypeConfig = treatment.WorkTypeConfig;
        BooleanParameters = treatment.BooleanParameters.ToList();
        NumericParameters = treatment.NumericParameters.ToList();
        NumericEnumerativeParameters = treatment.NumericEnumerativeParameters.ToList();
        TextParameters = treatment.TextParameters.ToList();
        WorkType = new WorkType(treatment.WorkType);
        Material = new Material(treatment.Material);
        MillingMachineAxis = treatment.MillingMachineAxis;
        MaterialAbutmentType = treatment.MaterialAbutmentType;
        MaterialProperties = treatment.MaterialProperties.ToList();
    }

    public Configuration WorkTypeConfig { get; set; }

    /// <summary>
    /// Requires WorkType to be set. A field missing from the JSON is left out of the result. A JSON
    /// entry with an unknown short name is dropped. Short names match case-insensitively with
    /// ordinal rules, so "Margin" matches "margin".
    /// </summary>
    public void SetBooleanParameters(List<JsonBooleanField> fields)
    {
        BooleanParameters = new List<DentalBooleanField>();
        // This query is deferred, so each FirstOrDefault below runs it again and builds fresh
        // field objects for every JSON entry. The boolean lookup here is made without the
        // material.
        IEnumerable<DentalBooleanField> fieldsassoc = WorkType.GetBooleanFieldsAssociated(EOverrideFilter.All).Select(x => DentalBooleanField.Create(x, null));

        foreach (JsonBooleanField jsonBoolean in fields)
        {
            DentalBooleanField fieldAssoc = fieldsassoc.FirstOrDefault(x => string.Equals(x.ShortName, jsonBoolean.ShortName, StringComparison.OrdinalIgnoreCase));
            if (fieldAssoc != null)
            {
                DentalBooleanField field = new DentalBooleanField(fieldAssoc, jsonBoolean.Value);
                BooleanParameters.Add(field);
            }
        }
    }

    public void SetNumericParameters(List<JsonNumericField> fields)
    {
        NumericParameters = new List<DentalNumericField>();
        // Passing Material means fields that depend on the material are also accepted.
        IEnumerable<DentalNumericField> fieldsassoc = WorkType.GetNumericFieldsAssociated(EOverrideFilter.All, Material).Select(x => new DentalNumericField(x));

        foreach (JsonNumericField jsonNumeric in fields)
        {
            DentalNumericField fieldAssoc = fieldsassoc.FirstOrDefault(x => string.Equals(x.ShortName, jsonNumeric.ShortName, StringComparison.OrdinalIgnoreCase));
            if (fieldAssoc != null)
            {
                // A saved entry with a null value keeps the configured default.
                DentalNumericField field = jsonNumeric.Value.HasValue ? new DentalNumericField(fieldAssoc, jsonNumeric.Value.Value) : fieldAssoc;
                NumericParameters.Add(field);
            }
        }
    }
    public void SetNumericEnumerativeParameters(List<JsonNumericEnumerativeField> fields)
    {
        NumericEnumerativeParameters = new List<DentalNumericEnumerativeField>();
        IEnumerable<DentalNumericEnumerativeField> fieldsassoc = WorkType.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, Material).Select(x => new DentalNumericEnumerativeField(x));

        foreach (JsonNumericEnumerativeField jsonNumericEnumerative in fields)
        {
            DentalNumericEnumerativeField fieldAssoc = fieldsassoc.FirstOrDefault(x => string.Equals(x.ShortName, jsonNumericEnumerative.ShortName, StringComparison.OrdinalIgnoreCase));
            if (fieldAssoc != null)
            {
                // The saved dependent fields are passed along with the chosen value.
                DentalNumericEnumerativeField field = new DentalNumericEnumerativeField(fieldAssoc, jsonNumericEnumerative.Value, jsonNumericEnumerative.DependentFields);
                NumericEnumerativeParameters.Add(field);
            }
        }
    }
    public void SetTextParameters(List<JsonTextField> fields)
    {
        TextParameters = new List<DentalTextField>();
        // The text fields are bound to the material's id. With no material, that id is null.
        IEnumerable<DentalTextField> fieldsassoc = WorkType.GetTextFieldsAssociated(EOverrideFilter.All, Material).Select(x => new DentalTextField(x, Material?.Id));

        foreach (JsonTextField jsonText in fields)
        {
            DentalTextField fieldAssoc = fieldsassoc.FirstOrDefault(
                x => string.Equals(x.ShortName, jsonText.ShortName, StringComparison.OrdinalIgnoreCase));
            if (fieldAssoc != null)
            {
                DentalTextField field = new DentalTextField(fieldAssoc, jsonText.Value);
                TextParameters.Add(field);
            }
        }
    }
    
    public WorkType WorkType { get; set; }

    public Material Material { get; set; }
    public string MillingMachineAxis { get; set; }
    public string MaterialAbutmentType { get; set; }

    /// <summary>
    /// Returns an empty list instead of null when the material or the configuration is missing.
    /// Otherwise it returns the abutment type short names assigned to the material's id.
    /// </summary>
    public IEnumerable<string> GetMaterialAbutmentTypesSupportedByMaterial()
    {
        if(Material == null || WorkTypeConfig == null)
        {
            return new List<string>();
        }
        return WorkTypeConfig?.GetMaterialAbutmentTypesShortName_AssignedTo(Material.Id);
    }

    /// <summary>
    /// Unlike the other Set methods, this one uses WorkTypeConfig without a null check. Because the
    /// candidates are materialized with ToList, a matched property object is changed in place. If
    /// the JSON repeats a short name, the same object is added twice and holds the last saved
    /// value.
    /// </summary>
    public void SetMaterialProperties(List<JsonMaterialProperty> properties)
    {
        MaterialProperties = new List<DentalMaterialProperty>();

        List<DentalMaterialProperty> propertiesassoc = WorkTypeConfig.GetAssignedPropertiesForMaterial(Material).Select(x => new DentalMaterialProperty(x)).ToList();

        foreach (JsonMaterialProperty property in properties)
        {
            DentalMaterialProperty propertyassoc = propertiesassoc.FirstOrDefault(x => string.Equals(x.ShortName, property.ShortName, StringComparison.OrdinalIgnoreCase));
            if (propertyassoc != null)
            {
                // The saved value becomes the DefaultValue on the matched property object itself.
                propertyassoc.DefaultValue = property.Value;
                MaterialProperties.Add(propertyassoc);
            }
        }
    }

    /// <summary>
    /// Returns false for an empty name or value, a missing configuration, or a property not
    /// assigned to the material. Otherwise it compares the property's OriginalDefaultValue with
    /// value using Equals.
    /// </summary>
    public bool IsMaterialPropertyDefault(string shortName, string value)
    {
        bool isDefault = false;

        if (string.IsNullOrEmpty(shortName) || string.IsNullOrEmpty(value))
        {
            return false;
        }

        var x = WorkTypeConfig?.GetAssignedPropertiesForMaterial(Material)?.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
        if (x == null)
        {
            return false;
        }
        var field = new DentalMaterialProperty((MaterialProperty)x);
        if (field != null)
        {
            isDefault = field.OriginalDefaultValue.Equals(value);
        }
        return isDefault;
    }
    
    /// <summary>
    /// The lookup is made without the material. The default is cast with "as bool?", so a default
    /// that is not a bool counts as null. In that case a null value matches it. Example: a default
    /// of true with a value of true gives true, and a value of null gives false.
    /// </summary>
    public bool IsBooleanFieldDefault(string shortName, bool? value)
    {
        bool isDefault = false;

        if (string.IsNullOrEmpty(shortName))
        {
            return false;
        }

        var x = WorkType?.GetBooleanFieldsAssociated(EOverrideFilter.All)?.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
        if (x == null)
        {
            return false;
        }
        var field = new DentalBooleanField((BooleanField)x);
        if (field != null)
        {
            isDefault = (field.OriginalDefaultValue as bool?).Equals(value);
        }

        return isDefault;
    }

    /// <summary>
    /// The comparison uses Equals with no rounding tolerance, so a value that differs from the
    /// default in its last digits does not count as the default. A null value is allowed, and the
    /// lookup is made without the material.
    /// </summary>
    public bool IsNumericFieldDefault(string shortName, double? value)
    {
        bool isDefault = false;

        if (string.IsNullOrEmpty(shortName))
        {
            return false;
        }

        var x = WorkType?.GetNumericFieldsAssociated(EOverrideFilter.All)?.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
        if (x == null)
        {
            return false;
        }
        var field = new DentalNumericField((NumericField)x);
        if (field != null)
        {
            isDefault = (field.OriginalDefaultValue).Equals(value);
        }
        return isDefault;
    }

    /// <summary>
    /// An empty value returns false, even when the configured default is itself empty.
    /// </summary>
    public bool IsTextFieldDefault(string shortName, string value)
    {
        bool isDefault = false;

        if (string.IsNullOrEmpty(shortName) || string.IsNullOrEmpty(value))
        {
            return false;
        }

        var x = WorkType?.GetTextFieldsAssociated(EOverrideFilter.All)?.FirstOrDefault(x => string.Equals(x.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
        if (x == null)
        {
            return false;
        }
        var field = new DentalTextField((TextField)x);
        if (field != null)
        {
            isDefault = field.OriginalDefaultValue.Equals(value);
        }
        return isDefault;
    }
    /// <summary>
    /// Returns null whenever a lookup fails and writes the reason to the running log. If both the
    /// material and the work type are missing, both messages are written before it returns. For
    /// every short-name lookup, the first case-insensitive match wins.
    /// </summary>
    public static Treatment CreateTreatment(LoadedWorktypeConfiguration wtd, string wtShortName, string materialShortName, string preferredCamTypeShortName = null, string preferredMaterialAbutmentTypeShortName = null)
    {
        Configuration configuration = wtd.Configuration.Value;
        Material material = configuration.Materials.FirstOrDefault(m => m.ShortName.Equals(materialShortName, StringComparison.OrdinalIgnoreCase));
        WorkType worktype = configuration.GetWorkTypes().FirstOrDefault(wt => wt.ShortName.Equals(wtShortName, StringComparison.OrdinalIgnoreCase));

        if (material == null || worktype == null)
        {
            if (material == null)
            {
                RunningLog.Instance.WriteLine($"The material {materialShortName} can not be found, treatment cannnot be created!");
            }
            if (worktype == null)
            {
                RunningLog.Instance.WriteLine($"The worktype {wtShortName} can not be found, treatment cannnot be created!");
            }
            return null;
        }

        Treatment treatment = new Treatment();

        treatment.WorkTypeConfig = configuration;
        treatment.WorkType = worktype;
        treatment.Material = material;

        if (preferredCamTypeShortName == null)
        {
            // With no preferred axis, the first cam type allowed for the material is taken. If the
            // material allows none, the treatment cannot be created.
            CamType defaultCamType = configuration.CamTypes.FirstOrDefault(c => material.CamTypeDecomposedIDs.Contains(c.Id));
            if (defaultCamType == null)
            {
                RunningLog.Instance.WriteLine($"No cam type is avaliable for the material {materialShortName}, treatment cannnot be created!");
                return null;
            }
            treatment.MillingMachineAxis = defaultCamType.ShortName;
        }
        else
        {
            // A preferred cam type must both match by name and be among the material's allowed cam
            // type ids. If it does not, creation fails, with no fallback to the default choice.
            CamType camType = configuration.CamTypes.FirstOrDefault(c => c.ShortName.Equals(preferredCamTypeShortName, StringComparison.OrdinalIgnoreCase) && material.CamTypeDecomposedIDs.Contains(c.Id));
            if (camType == null)
            {
                RunningLog.Instance.WriteLine($"The cam type {preferredCamTypeShortName} is not avaliable for the preferred material, treatment cannnot be created!");
                return null;
            }
            treatment.MillingMachineAxis = camType.ShortName;
        }

        if (preferredMaterialAbutmentTypeShortName == null)
        {
            // Takes the first abutment type assigned to the material. If none is assigned, the
            // value stays null and creation still continues.
            treatment.MaterialAbutmentType = configuration.GetMaterialAbutmentTypesShortName_AssignedTo(material.Id).FirstOrDefault();
        }
        else
        {
            // A preferred abutment type must be one of those assigned to the material, matched
            // case-insensitively. If it is not, creation fails.
            string pmat = configuration.GetMaterialAbutmentTypesShortName_AssignedTo(material.Id).FirstOrDefault(m => m.Equals(preferredMaterialAbutmentTypeShortName, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(pmat))
            {
                RunningLog.Instance.WriteLine($"The component type {preferredMaterialAbutmentTypeShortName} is not supporrted by the preferred material, treatment cannnot be created!");
                return null;
            }
            
            treatment.MaterialAbutmentType = pmat;
        }

        // The lists start with the configured defaults, and all four field kinds are fetched with
        // the material. These lists are filled in place, because a new Treatment starts with empty
        // lists.
        treatment.NumericParameters.AddRange(worktype.GetNumericFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalNumericField(x)));
        treatment.NumericEnumerativeParameters.AddRange(worktype.GetNumericEnumerativeFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalNumericEnumerativeField(x)));
        treatment.BooleanParameters.AddRange(worktype.GetBooleanFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalBooleanField(x)));
        treatment.TextParameters.AddRange(worktype.GetTextFieldsAssociated(EOverrideFilter.All, material).Select(x => new DentalTextField(x, material?.Id)));
        // Material properties come straight from the material's own list, not through
        // WorkTypeConfig.GetAssignedPropertiesForMaterial as in SetMaterialProperties.
        treatment.MaterialProperties.AddRange(material.MaterialProperties.Select(x => new DentalMaterialProperty(x)));

        return treatment;
    }
}
