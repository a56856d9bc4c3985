/*
 * Models a treatment record that is read from and written to XML under a "Treatment" root. It
 * holds project metadata plus a list of teeth, and each tooth keeps typed numeric Parameters and
 * any other child elements as raw elements, exposed as Dynamic name/value pairs. AddTreatment
 * turns a JSON work object and treatment into a tooth: it builds a new one through AddNewTooth and
 * a set of field renderers, or hands an existing one to AddTreatmentToExistingTooth. The
 * ShouldSerialize methods and Specified properties keep empty values out of the written XML. Save
 * writes the whole object through DataStorage.SerializeXMLData.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dental.Utils.Core.IO;
using Dental.Utils.WorkTypes.Json;

namespace Dental.Utils.Core;

[XmlRoot("Treatment")]
public class DentalProject : ExocadTreatment
{
    /// <summary>
    /// Starts empty rather than null, so ShouldSerializeName returns false for a new project until
    /// a name is set.
    /// </summary>
    private string _name = string.Empty;
    private DateTime _dateTime;
    private string _antagonistType;
    private string _jawMotion;

    #region Properties

    /// <summary>
    /// Not serialized; set by the code that loads the project or by Save(folder, ...). CreatedOn,
    /// UtcDateTime and the parameterless Save all read it.
    /// </summary>
    [XmlIgnore]
    public LTSFile? File { get; set; } // reference to the file where we have loaded the data


    [XmlIgnore]
    public LTSFolder? ContainingFolder { get; set; } // the parent folder  we found the data from ....


    // --------------------------------------------------------------
    [XmlIgnore]
    public DateTime CreatedOn => File.DateCreated.DateTime;

    /// <summary>
    /// Both this method and CreatedOn take their values from the attached file's timestamps, not
    /// from the serialized DateTime element.
    /// </summary>
    public DateTime UtcDateTime()
    {
        return File.UtcDateTime.UtcDateTime;
    }

    // --------------------------------------------------------------
    [XmlElement("ProjectGUID")]
    public Guid ProjectGUID { get; set; }

    /// <summary>
    /// Name, DateTime, AntagonistType and JawMotion raise a property change notification on each
    /// set; the other string elements are plain auto-properties.
    /// </summary>
    [XmlElement("Name")]
    public string? Name
    {
        get => _name;
        set
        {
            _name = value;
            RaisePropertyChanged(nameof(Name));
        }
    }

    [XmlElement("DateTime")]
    public DateTime DateTime
    {
        get => _dateTime;
        set
        {
            _dateTime = value;
            RaisePropertyChanged("DateTime");
        }
    }

    [XmlElement("AntagonistType")]
    public string AntagonistType
    {
        get => _antagonistType;
        set
        {
            _antagonistType = value;
            RaisePropertyChanged("AntagonistType");
        }
    }

    /// <summary>
    /// The XML element is MovementMarkerScan, so this property reads and writes that element
    /// despite its different name.
    /// </summary>
    [XmlElement("MovementMarkerScan")]
    public string JawMotion
    {
        get => _jawMotion;
        set
        {
            _jawMotion = value;
            RaisePropertyChanged("JawMotion");
        }
    }

    [XmlElement("CreatedBy")]
    public string CreatedBy { get; set; }

    [XmlElement("Description")]
    public string Description { get; set; }

    [XmlElement("Status")]
    public string Status { get; set; }

    [XmlElement("DentalDBBuildDate")]
    public string DentalDBBuildDate { get; set; }

    [XmlElement("DentalDBProductName")]
    public string DentalDBProductName { get; set; }

    [XmlElement("ToothColor")]
    public string ToothColor { get; set; }

    [XmlElement("Notes")]
    public string Notes { get; set; }

    [XmlElement(ElementName = "WTConfigVersion")]
    public string WTConfigVersion { get; set; }

    [XmlElement("DentalNotation")]
    public string DentalNotation { get; set; }

    /// <summary>
    /// Each Tooth element becomes an XMLToothDentalProject; the Dynamic helpers, GetWorkType and
    /// AddTreatment all iterate or search this list.
    /// </summary>
    [XmlArray("Teeth")]
    [XmlArrayItem(ElementName = "Tooth", Type = typeof(XMLToothDentalProject))]
    public List<XMLToothDentalProject> Teeth { get; set; }

    [XmlElement("TrayNo")]
    public string TrayNo { get; set; }

    [XmlElement("Practice")]
    public XMLPracticeDentalProject Practice { get; set; }

    [XmlElement("Patient")]
    public XMLPatientDentalProject Patient { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// XmlSerializer calls a public ShouldSerializeX method before writing property X, so each of
    /// these omits its element when the string is null or empty; a project with no dental notation
    /// writes no DentalNotation element.
    /// </summary>
    public bool ShouldSerializeDentalNotation()
    {
        return !string.IsNullOrEmpty(DentalNotation);
    }
    
    /// <summary>
    /// When set, ToothColor or Notes is written even when empty, so an empty element appears in the
    /// output instead of being omitted.
    /// </summary>
    [XmlIgnore]
    public bool ForceRenderToothColor { get; set; }

    [XmlIgnore]
    public bool ForceRenderNotes { get; set; }

    public bool ShouldSerializeToothColor()
    {
        return !string.IsNullOrEmpty(ToothColor) || ForceRenderToothColor;
    }

    public bool ShouldSerializeNotes()
    {
        return !string.IsNullOrEmpty(Notes) || ForceRenderNotes;
    }

    public bool ShouldSerializeDentalDBProductName()
    {
        return !string.IsNullOrEmpty(DentalDBProductName);
    }

    public bool ShouldSerializeDentalDBBuildDate()
    {
        return !string.IsNullOrEmpty(DentalDBBuildDate);
    }

    public bool ShouldSerializeStatus()
    {
        return !string.IsNullOrEmpty(Status);
    }

    public bool ShouldSerializeDescription()
    {
        return !string.IsNullOrEmpty(Description);
    }

    /// <summary>
    /// These three test the backing fields, which hold the same values the properties return.
    /// </summary>
    public bool ShouldSerializeName()
    {
        return !string.IsNullOrEmpty(_name);
    }

    public bool ShouldSerializeAntagonistType()
    {
        return !string.IsNullOrEmpty(_antagonistType);
    }

    public bool ShouldSerializeJawMotion()
    {
        return !string.IsNullOrEmpty(_jawMotion);
    }

    /// <summary>
    /// Flattens the dynamics of every tooth in Teeth order. Each tooth's Dynamics is rebuilt from
    /// its raw elements on each read, so the returned objects are copies and editing them does not
    /// change the project.
    /// </summary>
    public List<Dynamic> GetAllDynamics()
    {
        var allDynamics = new List<Dynamic>();

        foreach (var tooth in Teeth)
        {
            foreach (var dynamic in tooth.Dynamics)
            {
                allDynamics.Add(dynamic);
            }
        }

        return allDynamics;
    }

    /// <summary>
    /// Returns the dynamics of the first tooth with that number, or an empty list if none; the list
    /// is a fresh copy built from the tooth's raw elements.
    /// </summary>
    public List<Dynamic> GetDynamicsByToothNumber(int toothNumber)
    {
        var tooth = Teeth.FirstOrDefault(x => x.ToothNumber == toothNumber);
        if (tooth != null)
        {
            return tooth.Dynamics;
        }

        return new List<Dynamic>();
    }

    /// <summary>
    /// Names are compared exactly and case-sensitively; returns null when the tooth or the name is
    /// missing.
    /// </summary>
    public Dynamic? GetDynamicByToothNumberAndName(int toothNumber, string name)
    {
        var dynamics = GetDynamicsByToothNumber(toothNumber);
        return dynamics.FirstOrDefault(x => x.Name == name);
    }

    /// <summary>
    /// Uses tooth number 11 as the first tooth.
    /// </summary>
    public List<Dynamic> GetDynamicsOfFirstTooth()
    {
        return GetDynamicsByToothNumber(11);
    }

    /// <summary>
    /// Unlike GetDynamicByToothNumberAndName, this compares names case-insensitively by
    /// lower-casing both sides, so "mesialconnector" matches "MesialConnector".
    /// </summary>
    public Dynamic? GetDynamicOfFirstToothByName(string name)
    {
        var dynamics = GetDynamicsOfFirstTooth();
        return dynamics.FirstOrDefault(x => x.Name.ToLower() == name.ToLower());
    }

    /// <summary>
    /// Does nothing when no file is attached; the folder overload creates and attaches one.
    /// </summary>
    public async Task Save()
    {
        if (File !=null)
        {
            await DataStorage.SerializeXMLData(File, this);
        }
    }

    /// <summary>
    /// File name is the folder name, plus the work type short name if one is given, plus the
    /// project extension. An existing file is replaced. Errors are logged and rethrown, so the
    /// caller can tell whether the save failed.
    /// </summary>
    public async Task Save(LTSFolder folder, WorkType workType = null)
    {
        LTSFile? file = null;
        try
        {
            // Example: folder "Case01" with work type short name "CR" gives "Case01CR" followed by
            // the project extension; without a work type it is "Case01" plus the extension.
            if (workType == null)
            {
                file = await folder.CreateFileAsync(folder.Name + Constants.DENTAL_PROJECT_FILEEXTENSION,
                    CreationCollisionOption.ReplaceExisting);
            }
            else
            {
                file = await folder.CreateFileAsync(folder.Name + workType.ShortName + Constants.DENTAL_PROJECT_FILEEXTENSION,
                    CreationCollisionOption.ReplaceExisting);
            }

            // File is set before serializing, so after a failed write the project still refers to
            // the newly created file.
            File = file;
            await DataStorage.SerializeXMLData(file, this);
        }
        catch (Exception exception)
        {
            RunningLog.Instance.LogException(exception);
            throw;
        }
    }

    /// <summary>
    /// Distinct keeps first occurrences, so this is the reconstruction type of the first tooth in
    /// list order, or null when there are no teeth.
    /// </summary>
    public string GetWorkType()
    {
        var distinctWorkTypes = Teeth.Select(x => x.ReconstructionType).Distinct();
        return distinctWorkTypes.FirstOrDefault();
    }

    /// <summary>
    /// Tooth number: with isMultiDie it is the work object's number plus 100 (21 becomes 121);
    /// otherwise shiftedTooth when positive, else the work object's number. A multi-die call with
    /// no treatment returns before touching the project.
    /// </summary>
    public override void AddTreatment(JsonWorkObject workObject, JsonTreatment treatment, Configuration workTypeConfiguration,
        bool isMultiDie = false, int shiftedTooth = 0)
    {
        var toothNumber = isMultiDie ? workObject.Number + 100 : shiftedTooth > 0 ? shiftedTooth : workObject.Number;
        if (isMultiDie && treatment == null)
        {
            return;
        }
        
        // Matching on the computed number merges a second treatment for the same tooth into it
        // instead of adding a duplicate tooth.
        var toothInProject = Teeth.FirstOrDefault(x => x.ToothNumber == toothNumber);
        if (toothInProject == null)
        {
            AddNewTooth(toothNumber, workObject.DieDescription, treatment, workTypeConfiguration, workObject.IsConnectorSet);
        }
        else
        {
            AddTreatmentToExistingTooth(toothInProject, treatment, workTypeConfiguration);
        }
    }

    /// <summary>
    /// Builds one tooth in a fixed order: material data, a MesialConnector dynamic, numeric
    /// parameters, numeric enumerative parameters with their dependent text fields, text fields,
    /// boolean fields, material properties, then nested work type elements, and finally appends it
    /// to Teeth. Values go either into Parameters or, through AddDynamic, into the tooth's raw
    /// elements.
    /// </summary>
    protected void AddNewTooth(int toothNumber, string dieDescription, JsonTreatment treatment, Configuration workTypeConfiguration, bool isConnectorSet)
    {
        var newTooth = new XMLToothDentalProject();
        newTooth.ToothNumber = toothNumber;
        newTooth.ReconstructionType = ExtractShortNameFromNestedWorktypesNaming(treatment.WorkType.ShortName);

        // Material Specific
        newTooth.Material = treatment.Material.ShortName;
        newTooth.MMAxis = treatment.Material.MillingMachineAxis;
            
        if (!string.IsNullOrWhiteSpace(dieDescription))
        {
            newTooth.DieDescription = dieDescription;    
        }

        // Written as "true" or "false" with no type attribute, because the data type passed is
        // null.
        newTooth.AddDynamic("MesialConnector", isConnectorSet ? "true" : "false", null, null);

        // Matched by exact short name; only used at the end to decide whether nested work type
        // handling runs.
        var currentWorkType = workTypeConfiguration.GetWorkTypes().FirstOrDefault(x => x.ShortName == treatment.WorkType.ShortName);
        newTooth.Parameters = new List<Parameter>();

        var numericRenderer = new DefaultNumericDentalProjectFieldRenderer();
        foreach (var @field in treatment.NumericFields)
        {
            newTooth.Parameters.Add(numericRenderer.Render(newTooth.ToothNumber, @field));
        }

        var numericEnumerativeRenderer = new DefaultNumericEnumerativeDentalProjectFieldRenderer();
        foreach (var JsonField in treatment.NumericEnumerativeFields)
        {
            newTooth.Parameters.Add(numericEnumerativeRenderer.Render(newTooth.ToothNumber, JsonField));
            // Dependent text fields with blank values are dropped before any lookup.
            if (JsonField.DependentFields != null)
            {
                var dependentTextFields = JsonField.DependentFields.DependentTextualFields?.Where(a=>!string.IsNullOrWhiteSpace(a.Value));
                if (dependentTextFields != null)
                {
                    // The parent is matched case-insensitively by short name; if it is missing,
                    // the message is logged and only this field's dependents are skipped, since
                    // its parameter was already added.
                    var parentField = workTypeConfiguration.GetNumericEnumerativeFields()
                        ?.FirstOrDefault(a => string.Equals(a.ShortName, JsonField.ShortName, StringComparison.OrdinalIgnoreCase));
                    if (parentField == null)
                    {
                        RunningLog.Instance.WriteLine("The parent parameter {0} was not found in the configuration, this should not happen", JsonField.ShortName);
                        continue;
                    }

                    foreach (var fieldToRender in dependentTextFields)
                    {
                        // We need to verify configuration as the dependent field might be added to multiple parameters, which is also valid
                        var dependentParamInConfiguration = parentField?.DependentParameterList?.DependentTextualParameters
                            ?.FirstOrDefault(o => string.Equals(o.ShortName, fieldToRender.ShortName, StringComparison.OrdinalIgnoreCase));
                        // A dependent is rendered only if the configuration lists it under this
                        // parent and the parent's current value selects a value group whose
                        // choices include the dependent's value. Example: parent value 2 selects
                        // the group whose ValueID is "2" (case-sensitive), and dependent value
                        // "fine" must match a choice short name ignoring case; the result is an
                        // element named after the dependent with a ParentParamRef attribute
                        // holding the parent's short name.
                        if (dependentParamInConfiguration != null)
                        {
                            // Handle Dependent Field rendering
                            if (JsonField.Value != null && fieldToRender.Value != null)
                            {
                                var value = dependentParamInConfiguration.ValueGroups?.FirstOrDefault(o => string.Equals(o.ValueID, JsonField.Value.ToString()))
                                    ?.Choices?.FirstOrDefault(x => string.Equals(x.ShortName, fieldToRender.Value, StringComparison.OrdinalIgnoreCase));
                                if (value != null)
                                {
                                    var dynamic = new Dynamic
                                    {
                                        Name = fieldToRender.ShortName,
                                        Value = fieldToRender.Value
                                    };
                                    dynamic.Attributes.Add(new DynamicAttribute()
                                    {
                                        Name = "ParentParamRef",
                                        Value = JsonField.ShortName
                                    });
                                    newTooth.AddDynamic(dynamic);
                                }
                            }
                        }
                    }
                }
            }
        }

        var textRenderer = new DefaultTextDentalProjectFieldRenderer();
        // Text fields configured with IsRenderedAsNumericalField and an exactly matching short
        // name become numeric parameters; all others become text dynamics.
        foreach (var @field in treatment.TextFields)
        {
            // Check if this dynamic is configured to be rendered as Numeric Field
            // then we should convert the textfield to a Numeric Field as well
            var fieldConfigured = workTypeConfiguration.Fields.TextFields.FirstOrDefault(o => o.IsRenderedAsNumericalField.Value && o.ShortName == @field.ShortName);
            if (fieldConfigured != null)
            {
                // This textfield should be casted to a numeric field
                var convertedNumericFieldToRender = new JsonNumericField();
                convertedNumericFieldToRender.ShortName = @field.ShortName;
                var numericFieldValue = Conversions.AsDouble(@field.Value);
                // Text that cannot be read as a number is logged and falls back to a text dynamic
                // rather than being dropped.
                if (numericFieldValue == null)
                {
                    RunningLog.Instance.WriteLine("The text field {0} with value '{1}' can not be interpreted as numerical field and will be rendered as normal text field to the xml!", @field.ShortName, @field.Value);
                    newTooth.AddDynamic(textRenderer.Render(newTooth.ToothNumber, @field));
                }
                else
                {
                    // Value, minimum and maximum are all the parsed number, so "0.8" gives a
                    // parameter with Value, MinValue and MaxValue of 0.8.
                    convertedNumericFieldToRender.Value = numericFieldValue;
                    convertedNumericFieldToRender.MaxValue = numericFieldValue;
                    convertedNumericFieldToRender.MinValue = numericFieldValue;
                    newTooth.Parameters.Add(numericRenderer.Render(newTooth.ToothNumber, convertedNumericFieldToRender));
                }
            }
            else
            {
                newTooth.AddDynamic(textRenderer.Render(newTooth.ToothNumber, @field));
            }
        }

        var booleanRenderer = new DefaultBooleanDentalProjectFieldRenderer();
        foreach (var @field in treatment.BooleanFields)
        {
            newTooth.AddDynamic(booleanRenderer.Render(newTooth.ToothNumber, @field));
        }

        var propertyRenderer = new DefaultPropertiesDentalProjectFieldRenderer();
        // Properties whose value equals the not-defined placeholder are skipped, so only defined
        // material properties become elements.
        var propertyCheck = Constants.MATERIALPROPERTY_NOTDEFINED_PLACEHOLDER;
        foreach (var prop in treatment.Material.MaterialProperties)
        {
            if (prop.Value != propertyCheck)
            {
                newTooth.AddDynamic(propertyRenderer.Render(newTooth.ToothNumber, prop));
            }
        }
        
        if (currentWorkType.IsNestedWorktype)
        {
            AddNestedImplantBasedWorktype(newTooth, treatment, workTypeConfiguration);
            // Elements sharing a local name are reduced to the first one, so two MesialConnector
            // elements leave only the earlier. ToList copies the kept elements before Clear, so
            // clearing does not empty them.
            var cleaned = newTooth.Others.GroupBy(x => x.Name.LocalName).Select(g => g.First()).ToList();
            newTooth.Others.Clear();
            newTooth.Others = cleaned;
        }

        Teeth.Add(newTooth);
    }

    public override string ToString()
    {
        // A null name becomes empty and Trim then drops the leading space, giving "- " plus the
        // GUID; a name "case" gives "CASE - " plus the GUID.
        return $"{(Name ?? string.Empty).ToUpper()} - {ProjectGUID}".Trim();
    }

    #endregion
}

/// <summary>
/// Practice and Patient child elements of the treatment, stored as plain strings.
/// </summary>
public class XMLPracticeDentalProject
{
    [XmlElement("PracticeId")]
    public string PracticeId { get; set; }

    [XmlElement("PracticeName")]
    public string PracticeName { get; set; }
}

public class XMLPatientDentalProject
{
    [XmlElement("PatientId")]
    public string PatientId { get; set; }

    [XmlElement("PatientName")]
    public string PatientName { get; set; }

    [XmlElement("PatientFirstName")]
    public string PatientFirstName { get; set; }
}

/// <summary>
/// One Parameter element. ParamType and ShortName stay in sync: setting either updates the other's
/// backing field directly, without re-entering the other setter.
/// </summary>
public class Parameter
{
    public Parameter()
    {
    }

    public Parameter(EParameterType paramType)
    {
        ParamType = paramType;
    }

    /// <summary>
    /// Copies the configured bounds and the current value; the short name comes from the enum name.
    /// </summary>
    public Parameter(EParameterType paramType, NumericParameter numericParameter, double? currendValue)
    {
        ParamType = paramType;
        ShortName = paramType.ToString();

        MinValue = (double)numericParameter.MinValue;
        MaxValue = (double)numericParameter.MaxValue;

        Value = currendValue;
    }

    [XmlIgnore]
    private EParameterType _paramType;

    [XmlIgnore]
    public EParameterType ParamType
    {
        get => _paramType;
        set
        {
            // Returns early when unchanged; otherwise the short name is replaced by the enum
            // member's name.
            if (_paramType == value)
            {
                return;
            }

            _paramType = value;
            _shortName = value.ToString();
        }
    }

    [XmlIgnore]
    private string _shortName = EParameterType.MinThickness.ToString();

    [XmlElement("Type")]
    public string ShortName
    {
        get => _shortName;
        set
        {
            // A case-insensitive match leaves the stored text as it was, so setting "minthickness"
            // over "MinThickness" changes nothing. Otherwise the text is parsed to the enum,
            // falling back to Unknown when it does not parse, while the raw text is kept for
            // writing.
            if (string.Equals(_shortName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _shortName = value;
            _paramType = Conversions.AsEnum<EParameterType>(value) ?? EParameterType.Unknown;
        }
    }

    [XmlElement("Value")]
    public double? Value { get; set; }

    [XmlElement(ElementName = "MinValue")]
    public double? MinValue { get; set; }

    [XmlElement(ElementName = "MaxValue")]
    public double? MaxValue { get; set; }

    /// <summary>
    /// Written with the invariant culture, so 0.05 is "0.05" even where the decimal separator is a
    /// comma; reading parses through Conversions.AsDouble.
    /// </summary>
    [XmlElement(ElementName = "StepSize")]
    public string? StepSizeXML
    {
        get
        {
            if (!StepSize.HasValue)
            {
                return null;
            }

            return StepSize.Value.ToString(CultureInfo.InvariantCulture);
        }
        set => StepSize = Conversions.AsDouble(value);
    }

    [XmlIgnore]
    public double? StepSize { get; set; }

    /// <summary>
    /// XmlSerializer checks a public XSpecified member before writing X; these read-only flags omit
    /// each element when its value is null.
    /// </summary>
    [XmlIgnore]
    public bool MinValueSpecified
    {
        get { return MinValue.HasValue; }
    }

    [XmlIgnore]
    public bool ValueSpecified
    {
        get { return Value.HasValue; }
    }

    [XmlIgnore]
    public bool MaxValueSpecified
    {
        get { return MaxValue.HasValue; }
    }

    [XmlIgnore]
    public bool StepSizeSpecified
    {
        get { return StepSize.HasValue; }
    }
}

public class Dynamic
{
    private List<DynamicAttribute> _attributes = new();

    public List<DynamicAttribute> Attributes => _attributes;

    // Name of the element, like "ENamelThickness"
    public string Name { get; set; }

    // Value, like "1.2"
    public string Value { get; set; }

    // "numeric", "text, or "bool"
    public string DataType { get; set; }

    public override string ToString()
    {
        return "Name: " + Name + "\tValue: " + Value;
    }
}

public class DynamicAttribute
{
    // Name of the element
    public string Name { get; set; }

    // Value
    public string Value { get; set; }
}

public class ToothBase
{
    [XmlElement("Number")]
    public int ToothNumber { get; set; }

    /// <summary>
    /// XmlAnyElement collects every child element not bound to another member, so dynamics and
    /// other unmapped tooth data are kept here and written back out.
    /// </summary>
    [XmlAnyElement]
    public List<FakeXElement> Others { get; set; }

    private List<Dynamic> _dynamics;

    /// <summary>
    /// Rebuilt from Others on every read: each raw element becomes a Dynamic with its local name,
    /// text value and attributes, including any type attribute, so changes to the returned list are
    /// not written back.
    /// </summary>
    [XmlIgnore]
    public List<Dynamic> Dynamics
    {
        get
        {
            _dynamics = new List<Dynamic>();
            foreach (var item in Others)
            {
                var singleDynamic = new Dynamic
                {
                    Name = item.Name.LocalName,
                    Value = item.Value
                };

                if (item.HasAttributes)
                {
                    foreach (var attribute in item.Attributes())
                    {
                        singleDynamic.Attributes.Add(new DynamicAttribute()
                        {
                            Name = attribute.Name.LocalName,
                            Value = attribute.Value,
                        });
                    }
                }

                _dynamics.Add(singleDynamic);
            }

            return _dynamics;
        }
    }

    /// <summary>
    /// Removes all raw elements, dropping every dynamic but keeping Number, ReconstructionType and
    /// the typed members.
    /// </summary>
    public void ClearDynamics()
    {
        Others.Clear();
    }

    [XmlElement("ReconstructionType")]
    public string ReconstructionType { get; set; }

    /// <summary>
    /// A null value becomes empty text, a non-empty data type becomes a "type" attribute, and each
    /// given attribute is added by name. Others is created on first use, so a tooth loaded without
    /// extra elements can still receive dynamics.
    /// </summary>
    public void AddDynamic(string name, string value, string dataType, List<DynamicAttribute> attributes = null)
    {
        var fakeElement = new FakeXElement(name);
        fakeElement.Value = value ?? string.Empty;

        if (!string.IsNullOrEmpty(dataType))
        {
            fakeElement.Add(new XAttribute("type", dataType));
        }

        if (attributes != null)
        {
            foreach (var item in attributes)
            {
                fakeElement.Add(new XAttribute(item.Name, item.Value));
            }
        }

        if (Others == null)
        {
            Others = new List<FakeXElement>();
            
        }
        
        Others.Add(fakeElement);
        
    }

    /// <summary>
    /// The Dynamic's DataType becomes the type attribute and its Attributes list is passed through.
    /// </summary>
    public void AddDynamic(Dynamic dyn)
    {
        AddDynamic(dyn.Name, dyn.Value, dyn.DataType, dyn.Attributes);
    }
}

public class XMLToothDentalProject : ToothBase, ITooth
{
    [XmlElement(ElementName = "WTVersion")]
    public string WTVersion { get; set; }

    [XmlArray(ElementName = "Parameters")]
    [XmlArrayItem(ElementName = "Parameter", Type = typeof(Parameter))]
    public List<Parameter> Parameters { get; set; }

    [XmlElement(ElementName = "DieDescription")]
    public string DieDescription { get; set; }

    /// <summary>
    /// These start as empty strings, so an unset material, axis or apply type is not null.
    /// </summary>
    [XmlElement("Material")]
    public string Material { get; set; } = string.Empty;

    [XmlElement(ElementName = "MMAxis")]
    public string MMAxis { get; set; } = string.Empty;
    
    [XmlElement("ApplyType")]
    public string ApplyType { get; set; } = string.Empty;
}
