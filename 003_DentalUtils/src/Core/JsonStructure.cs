/*
 * Defines the JSON shape of a dental project: contacts, work objects with their treatments,
 * materials and typed fields, bulk data, construction files, implant data and a private extension.
 * JsonTreatment converts between this shape and the Treatment model in both directions. It can
 * also build a new treatment from a work-type configuration, filling each field from configured
 * values with overrides taking precedence. JsonWorkObject.Load expands a jaw-wide work object into
 * one tooth object per tooth number, and these tooth objects share the same treatment instances.
 * The field classes here are the inputs that the renderer classes turn into Parameter and Dynamic
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.Portal;
using Dental.Utils.WorkTypes;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.Core
{
    public class JsonContact
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string SurName { get; set; } = String.Empty;
        [JsonProperty]
        public string LastName { get; set; } = String.Empty;
        [JsonProperty]
        public string ImageContent { get; set; } = String.Empty;
        /// <summary>
        /// StringEnumConverter writes the contact type as its enum name rather than its number, so
        /// renaming an enum member changes the JSON.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public JsonContactType ContactType { get; set; }
        /// <summary>
        /// Not serialized and built on every read: "A" and "B" give "A B", and two empty names give
        /// a single space.
        /// </summary>
        [JsonIgnore]
        public string FullName => SurName + " " + LastName;

        /// <summary>
        /// Builds a user contact from a profile by reading the wrapped Value of each profile
        /// property. SurName takes the first name, and ImageContent stays empty.
        /// </summary>
        public static JsonContact CreateFrom(User profile)
        {
            return new JsonContact()
            {
                ContactType = JsonContactType.User,
                Id = profile.ID.Value,
                SurName = profile.Firstname.Value,
                LastName = profile.Lastname.Value,
            };
        }
    }

    public class JsonMaterialProperty
    {
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// In ConvertFrom, MillingMachineAxis and MaterialAbutmentType are copied from the Treatment
    /// itself rather than from its material. MaterialProperties holds only properties whose value
    /// differs from the not-defined placeholder.
    /// </summary>
    public class JsonMaterial
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        public string MillingMachineAxis { get; set; } = string.Empty;
        public string MaterialAbutmentType { get; set; } = string.Empty;
        [JsonProperty]
        public List<JsonMaterialProperty> MaterialProperties { get; set; } = new List<JsonMaterialProperty>();
    }

    /// <summary>
    /// The numeric renderer copies every nullable member straight into a Parameter, so null bounds
    /// stay null there.
    /// </summary>
    public class JsonNumericField
    {
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public double? Value { get; set; } = null;
        [JsonProperty]
        public double? MaxValue { get; set; } = null;
        [JsonProperty]
        public double? MinValue { get; set; } = null;
        public double? StepSize { get; set; } = null;
    }

    /// <summary>
    /// RuleId has no initializer, so it starts as Guid.Empty. DefaultTextDentalProjectFieldRenderer
    /// uses it to look up a special renderer.
    /// </summary>
    public class JsonTextField
    {
        public Guid Id { get; set; } = Guid.Empty;
        public Guid RuleId { get; set; }
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// DependentFields stays null when the source had no dependent parameters, so readers must
    /// check for null before use.
    /// </summary>
    public class JsonNumericEnumerativeField
    {
        public Guid Id { get; set; } = Guid.Empty;
        public Guid RuleId { get; set; }
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public int? Value { get; set; } = null;
        [JsonProperty]
        public JsonDependentFields DependentFields { get; set; } = null;
    }

    public class JsonDependentFields
    {
        [JsonProperty]
        public List<JsonDependentTextField> DependentTextualFields { get; set; } = null;
    }

    public class JsonDependentTextField
    {
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public string Value { get; set; } = string.Empty;
    }

    public class JsonBooleanField
    {
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public bool? Value { get; set; } = null;
    }

    /// <summary>
    /// Target of a set of treatments: either one tooth, given by Number, or a whole jaw or both
    /// jaws, as given by ApplyType.
    /// </summary>
    public class JsonWorkObject
    {
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public JsonApplyType ApplyType { get; set; }
        [JsonProperty]
        public int Number { get; set; }
        public string DieDescription { get; set; }
        public bool IsConnectorSet { get; set; } = false;
        public string ConnectorColor { get; set; }
        public int ConnectorOpacity { get; set; } = 100;
        [JsonProperty]
        public JsonImplantInfo ImplantInfo { get; set; }
        [JsonProperty]
        public List<JsonTreatment> Treatments { get; set; } = new List<JsonTreatment>();

        /// <summary>
        /// For a tooth target, returns a one-item list holding this same object. Otherwise it
        /// creates one tooth object per number of the chosen jaw set. Each new object keeps only
        /// ApplyType, Number and Treatments; die, connector and implant data are not copied.
        /// </summary>
        public List<JsonWorkObject> Load()
        {
            List<JsonWorkObject> objects = new List<JsonWorkObject>();

            if (ApplyType == JsonApplyType.Tooth)
            {
                objects.Add(this);
            }
            else
            {
                foreach (int number in GetToothNumbers())
                {
                    JsonWorkObject wo = new JsonWorkObject
                    {
                        ApplyType = JsonApplyType.Tooth,
                        Number = number,
                    };
                    // Each tooth gets its own list, so adding or removing a treatment on one tooth
                    // leaves the others alone. The treatment objects themselves are shared, so
                    // editing one through any tooth changes it for all.
                    foreach (JsonTreatment treatment in Treatments)
                    {
                        wo.Treatments.Add(treatment);
                    }
                    objects.Add(wo);
                }
            }

            return objects;
        }

        /// <summary>
        /// Maps LowerJaw, UpperJaw and BothJaws to the matching number sets in Teeth; any other
        /// apply type gives null.
        /// </summary>
        private IEnumerable<int> GetToothNumbers()
        {
            if (ApplyType == JsonApplyType.LowerJaw)
            {
                return Teeth.TOOTH_NUMBERS_LOWER;
            }
            else if (ApplyType == JsonApplyType.UpperJaw)
            {
                return Teeth.TOOTH_NUMBERS_UPPER;
            }
            else if (ApplyType == JsonApplyType.BothJaws)
            {
                return Teeth.TOOTH_NUMBERS_ALL;
            }
            return null;
        }
    }

    /// <summary>
    /// Plain holder for a file name, material and color; the setters store any value as given,
    /// including null.
    /// </summary>
    public class JsonBulkData
    {
        private string _fileName;
        private string _material;
        private string _color;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        [JsonProperty]
        public string Material
        {
            get { return _material; }
            set { _material = value; }
        }
        [JsonProperty]
        public string Color
        {
            get { return _color; }
            set { _color = value; }
        }
    }

    public class JsonWorktype
    {
        [JsonProperty]
        public Guid Id { get; set; } = Guid.Empty;
        [JsonProperty]
        public string ShortName { get; set; } = string.Empty;
        [JsonProperty]
        public bool HiddenFromUser { get; set; } = false;
        public bool IsImplantBased { get; set; } = false;
        /// <summary>
        /// Computed and not serialized. "A B" splits into 2 parts and gives true, "A" gives false,
        /// and a null name counts as 0 parts and gives false. A leading, trailing or doubled space
        /// also adds an extra, empty part.
        /// </summary>
        [JsonIgnore]
        public bool IsNestedWorktype => (ShortName?.Split(" ").Count() ?? 0) > 1;
    }

    public class JsonTreatment
    {
        private Guid _id = Guid.Empty;
        [JsonProperty]
        public Guid Id { get => _id; set => _id = value; }
        [JsonProperty]
        public JsonWorktype WorkType { get; set; } = null;
        [JsonProperty]
        public JsonMaterial Material { get; set; } = null;
        [JsonProperty]
        public List<JsonNumericField> NumericFields { get; set; } = new List<JsonNumericField>();
        [JsonProperty]
        public List<JsonNumericEnumerativeField> NumericEnumerativeFields { get; set; } = new List<JsonNumericEnumerativeField>();
        [JsonProperty]
        public List<JsonTextField> TextFields { get; set; } = new List<JsonTextField>();
        [JsonProperty]
        public List<JsonBooleanField> BooleanFields { get; set; } = new List<JsonBooleanField>();

        /// <summary>
        /// Builds the JSON form of a Treatment. It copies the work type, the material if there is
        /// one, and every parameter list. Each field's Value comes from the source parameter's
        /// DefaultValue.
        /// </summary>
        public static JsonTreatment ConvertFrom(Treatment treatment)
        {
            JsonTreatment t = new JsonTreatment();

            t.Id = treatment.Id;
            t.WorkType = new JsonWorktype
            {
                Id = treatment.WorkType.Id,
                ShortName = treatment.WorkType.ShortName,
                HiddenFromUser = treatment.WorkType.IsHidden,
                IsImplantBased = treatment.WorkType.IsImplantBased,
            };
            // When the treatment has no material, t.Material stays null.
            if (treatment.Material != null)
            {
                t.Material = new JsonMaterial
                {
                    Id = treatment.Material.Id,
                    ShortName = treatment.Material.ShortName,
                    MillingMachineAxis = treatment.MillingMachineAxis,
                    MaterialAbutmentType = treatment.MaterialAbutmentType,
                };

            }

            // Properties whose default equals the not-defined placeholder are left out, so only
            // defined properties reach the JSON. Adding a property needs t.Material, which is set
            // above only when the treatment has a material.
            string propertyPlaceholder = Constants.MATERIALPROPERTY_NOTDEFINED_PLACEHOLDER;
            foreach (DentalMaterialProperty property in treatment.MaterialProperties)
            {
                JsonMaterialProperty jsonProperty = new JsonMaterialProperty();
                jsonProperty.Id = property.Id;
                jsonProperty.ShortName = property.ShortName;
                jsonProperty.Value = property.DefaultValue;

                if (propertyPlaceholder != jsonProperty.Value)
                {
                    t.Material.MaterialProperties.Add(jsonProperty);
                }
            }

            foreach (DentalNumericField f in treatment.NumericParameters)
            {
                JsonNumericField field = new JsonNumericField
                {
                    Id = f.Id,
                    ShortName = f.ShortName,
                    Value = f.DefaultValue,
                    MinValue = f.MinValue,
                    MaxValue = f.MaxValue,
                    StepSize = f.StepSize,
                };

                t.NumericFields.Add(field);
            }
            foreach (DentalNumericEnumerativeField f in treatment.NumericEnumerativeParameters)
            {
                JsonNumericEnumerativeField field = new JsonNumericEnumerativeField
                {
                    Id = f.Id,
                    ShortName = f.ShortName,
                    Value = f.DefaultValue,
                };

                // Dependent text parameters are copied only when present; otherwise
                // DependentFields stays null rather than becoming an empty list.
                if (f.DependentTextualParameters != null)
                {
                    field.DependentFields = new JsonDependentFields();
                    field.DependentFields.DependentTextualFields = new List<JsonDependentTextField>();

                    foreach(var di in f.DependentTextualParameters)
                    {
                        field.DependentFields.DependentTextualFields.Add(new JsonDependentTextField
                        {
                            ShortName = di.ShortName,
                            Value = di.Value,
                        });
                    }
                }
                t.NumericEnumerativeFields.Add(field);
            }
            foreach (DentalBooleanField f in treatment.BooleanParameters)
            {
                JsonBooleanField field = new JsonBooleanField
                {
                    Id = f.Id,
                    ShortName = f.ShortName,
                    Value = f.DefaultValue,
                };
                t.BooleanFields.Add(field);
            }
            foreach (DentalTextField f in treatment.TextParameters)
            {
                JsonTextField field = new JsonTextField
                {
                    Id = f.Id,
                    ShortName = f.ShortName,
                    Value = f.DefaultValue,
                };
                t.TextFields.Add(field);
            }

            return t;
        }

        /// <summary>
        /// Rebuilds a Treatment against a configuration. The work type and the material are each
        /// looked up by id first and then by short name, so JSON whose ids differ from the
        /// configuration can still match by name. The field lists are then handed to the Treatment
        /// setters.
        /// </summary>
        public static Treatment ConvertTo(JsonTreatment jsonTreatment, Configuration workTypeconfig)
        {
            Treatment treatment = new Treatment();

            treatment.Id = jsonTreatment.Id;
            treatment.WorkTypeConfig = workTypeconfig;
            //Find Worktype
            treatment.WorkType = workTypeconfig.GetWorkTypes().FirstOrDefault(x => x.Id == jsonTreatment.WorkType.Id);
            if (treatment.WorkType == null)
            {
                treatment.WorkType = workTypeconfig.GetWorkTypes().FirstOrDefault(x => x.ShortName == jsonTreatment.WorkType.ShortName);
            }

            // With no JSON material, Material?.Id is null and equals no Guid, so the name lookup
            // runs and matches only a material whose ShortName is null.
            treatment.Material = workTypeconfig.GetMaterials().FirstOrDefault(x => x.Id == jsonTreatment.Material?.Id);
            if (treatment.Material == null)
            {
                treatment.Material = workTypeconfig.GetMaterials().FirstOrDefault(x => x.ShortName == jsonTreatment.Material?.ShortName);
            }

            // The abutment type, material properties and milling axis are taken from the JSON only
            // when a configured material was found; otherwise they are dropped.
            if (treatment.Material != null)
            {
                treatment.MaterialAbutmentType = jsonTreatment.Material.MaterialAbutmentType;
            }

            // The field lists are passed on unchanged, after WorkType and Material have been
            // resolved.
            treatment.SetBooleanParameters(jsonTreatment.BooleanFields);
            treatment.SetNumericParameters(jsonTreatment.NumericFields);
            treatment.SetNumericEnumerativeParameters(jsonTreatment.NumericEnumerativeFields);
            treatment.SetTextParameters(jsonTreatment.TextFields);

            if (treatment.Material != null)
            {
                //Set Properties 
                treatment.SetMaterialProperties(jsonTreatment.Material.MaterialProperties);
                treatment.MillingMachineAxis = jsonTreatment.Material.MillingMachineAxis;
            }

            return treatment;
        }

        /// <summary>
        /// Creates a new treatment for the work type whose short name matches wtShortName, ignoring
        /// case, or returns null when none matches. Each field is built from the work type's fields
        /// associated with the given material, and an override, when set, wins over the base value.
        /// </summary>
        public static JsonTreatment CreateTreatment(Configuration workTypeConfiguration, string wtShortName, JsonMaterial material)
        {
            JsonTreatment jsonTreatment = null;
            // Equals is called on each ShortName, so every configured work type needs a non-null
            // short name.
            WorkType wt = workTypeConfiguration.WorkTypes.FirstOrDefault(o => o.ShortName.Equals(wtShortName, StringComparison.OrdinalIgnoreCase));
            
            if (wt != null)
            {
                // Links the found work type to the configuration before its associated fields are
                // queried below.
                wt.Configuration = workTypeConfiguration;

                jsonTreatment = new JsonTreatment()
                {
                    Id = Guid.NewGuid(),
                    Material = material,
                };

                // Add WorkType information
                jsonTreatment.WorkType = new JsonWorktype()
                {
                    Id = wt.Id,
                    ShortName = wt.ShortName,
                    HiddenFromUser = wt.IsHidden,
                    IsImplantBased = wt.IsImplantBased,
                };

                // The property initializers already create these lists, so on a freshly built
                // object these checks find them non-null.
                if (jsonTreatment.BooleanFields == null)
                    jsonTreatment.BooleanFields = new List<JsonBooleanField>();
                if (jsonTreatment.TextFields == null)
                    jsonTreatment.TextFields = new List<JsonTextField>();
                if (jsonTreatment.NumericFields == null)
                    jsonTreatment.NumericFields = new List<JsonNumericField>();

                // Only the material id is used as a filter; material.Id is read here, so material
                // must not be null.
                Material matFilter = new Material() { Id = material.Id };
                // The ?. leaves toAddBool null when no field set is returned. Select is lazy, so
                // the projection runs during AddRange.
                IEnumerable<JsonBooleanField> toAddBool = wt.GetBooleanFieldsAssociated(EOverrideFilter.All, matFilter)?.Select(x =>
                {
                    JsonBooleanField item = new JsonBooleanField
                    {
                        Id = x.Id,
                        Value = x.ValueOverride ?? x.Value,
                        ShortName = x.ShortName,
                    };

                    return item;
                });
                IEnumerable<JsonTextField> toAddText = wt.GetTextFieldsAssociated(EOverrideFilter.All, matFilter)?.Select(x =>
                {
                    JsonTextField item = new JsonTextField
                    {
                        Id = x.Id,
                        ShortName = x.ShortName,
                        Value = x.ValueOverride.Value ?? x.Value.Value,
                        RuleId = x.Rule,
                    };

                    return item;
                });
                IEnumerable<JsonNumericField> toAddNum = wt.GetNumericFieldsAssociated(EOverrideFilter.All, matFilter)?.Select(x =>
                {
                    JsonNumericField item = new JsonNumericField
                    {
                        Id = x.Id,
                        ShortName = x.ShortName,
                        Value = x.ValueOverride ?? x.Value.Value,
                        MaxValue = x.MaxValueOverride ?? x.MaxValue,
                        MinValue = x.MinValueOverride ?? x.MinValue,
                        StepSize = x.StepSizeOverride ?? x.StepSize,
                    };

                    return item;
                });

                // Null results from the lookups are skipped, so a work type without fields of a
                // kind adds nothing of that kind.
                if (toAddBool != null)
                    jsonTreatment.BooleanFields.AddRange(toAddBool);
                if (toAddText != null)
                    jsonTreatment.TextFields.AddRange(toAddText);
                if (toAddNum != null)
                    jsonTreatment.NumericFields.AddRange(toAddNum);
            }
            return jsonTreatment;
        }
    }

    /// <summary>
    /// Construction file entry covering a tooth range, with file name, SHA-1 hash text and part
    /// type; nothing here checks the hash.
    /// </summary>
    public class JsonConstructionFile
    {
        [JsonProperty]
        public int ToothNumberFrom { get; set; }
        [JsonProperty]
        public int ToothNumberTo { get; set; }
        [JsonProperty]
        public string Filename { get; set; }
        [JsonProperty]
        public string FileHashSHA1 { get; set; }
        [JsonProperty]
        public string PartType { get; set; }
    }

    /// <summary>
    /// Implant description strings for a work object; all of them start as null.
    /// </summary>
    public class JsonImplantInfo
    {
        [JsonProperty]
        public string Geometry { get; set; }
        [JsonProperty]
        public string SupplierName { get; set; }
        [JsonProperty]
        public string SupplierSystem { get; set; }
        [JsonProperty]
        public string Library { get; set; }
        [JsonProperty]
        public string Type { get; set; }
        [JsonProperty]
        public string Subtype { get; set; }
    }

    public class PrivateExtension
    {
        [JsonProperty]
        public Guid ClientID { get; set; }
        [JsonProperty]
        public string InternalJobNumber { get; set; }
        [JsonProperty]
        public Dictionary<Guid, Guid> WorktypeLock { get; set; } = new Dictionary<Guid, Guid>();
        [JsonProperty]
        public string ProjectOrderFilesToUpload { get; set; }
        /// <summary>
        /// UploadedFiles and FilteredFiles are readonly fields, so the collection references cannot
        /// be replaced after construction; only their contents can change.
        /// </summary>
        [JsonProperty]
        public readonly CompatibleCollection<string> UploadedFiles = new CompatibleCollection<string>();
        [JsonProperty]
        public readonly CompatibleCollection<ProjectFile> FilteredFiles = new CompatibleCollection<ProjectFile>();
        [JsonProperty]
        public Guid SelectedContactId { get; set; }

        /// <summary>
        /// Case-sensitive substring match on the job number. A null job number never matches, and
        /// an empty search string matches any non-null job number.
        /// </summary>
        public bool MatchSearch(string s)
        {
            return InternalJobNumber?.Contains(s) ?? false;
        }
    }
}
