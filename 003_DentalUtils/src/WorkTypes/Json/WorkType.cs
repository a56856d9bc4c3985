/*
 * Holds one work type's persisted settings (flags, color, icon, layers, group, links to
 * implant-based work types) and edits the link tables stored in its owning Configuration. Most
 * property setters go through the base class's Set, and the [JsonProperty] members are what
 * JSON.NET reads and writes. The icon string passes through ExternalResourceHandler in both
 * directions. Each Get...FieldsAssociated method joins a Configuration field list with this work
 * type's link rows, copies each matched field, adds work-type and then material defaults, and
 * finally stores ValueOverride as ApplicationValue. The Add/Remove methods change Configuration's
 * link lists and then call TriggerSerializeNoWait, so most helpers need Configuration to be set
 * before they are called.
 */
using System.ComponentModel;
using Dental.Utils.Core;
using Dental.Utils.WorkTypes.ExternalResources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.WorkTypes.Json;

public class WorkType : ConfigObject<string>
{
  /// <summary>
  /// Raw icon string as read from or written to JSON under the name "IconPathData"; the public
  /// IconPathData resolves it lazily.
  /// </summary>
  private string? _iconPathDataJson;

  /// <summary>
  /// Cache of the resolved icon data; while it stays null, every read of IconPathData resolves it
  /// again.
  /// </summary>
  private string? _iconPathData;

  private bool _autoConnector = false;

  private bool _connectorPossible = false;

  private bool _toothShownMinimized = false;

  private bool _implantPossible = false;

  private bool _seperateGingivaScanPossible = false;

  private bool _connectorCanConnectThrough = false;

  private bool _requiresAdvancedModule;

  private bool _askForUnimax;

  private Guid? _antagonist;

  private bool _isHidden;

  private bool _isImplantBased;
  private bool _excludeFromDesign;

  private Configuration? _configuration;

  /// <summary>
  /// Starts as Guid.Empty rather than null, and Reset restores the same value.
  /// </summary>
  private Guid? _applyType = Guid.Empty;

  public WorkType()
  {
  }

  /// <summary>
  /// Copy constructor. Color is copied value by value into this instance's own Color object, but
  /// Configuration, Layers and ConnectedWorkTypes are assigned by reference, so the copy and the
  /// source share those objects. The raw icon string is read from the source's backing field, so
  /// the serializing getter with its SetImagePath call is not run. HasTreatment, IsLocked and
  /// OrderNr are not copied and keep their defaults.
  /// </summary>
  public WorkType(WorkType source) : base(source)
  {
    Group = source.Group;
    source.Color.CopyTo(Color);
    ApplyType = source.ApplyType;
    IconPathDataJson = source._iconPathDataJson;
    IconPathData = source.IconPathData;
    HasAutoConnector = source.HasAutoConnector;
    IsConnectorPossible = source.IsConnectorPossible;
    IsImplantPossible = source.IsImplantPossible;
    IsSeperateGingivaScanPossible = source.IsSeperateGingivaScanPossible;
    ExcludeFromMultiDieMode = source.ExcludeFromMultiDieMode;
    ConnectorCanConnectThrough = source.ConnectorCanConnectThrough;
    RequiresAdvancedModule = source.RequiresAdvancedModule;
    Configuration = source.Configuration;
    AskForUnimax = source.AskForUnimax;
    Antagonist = source.Antagonist;
    IsHidden = source.IsHidden;
    IsImplantBased = source.IsImplantBased;
    ToothShownMinimized = source.ToothShownMinimized;
    Layers = source.Layers;
    ConnectedWorkTypes = source.ConnectedWorkTypes;
    ExcludeFromDesign = source.ExcludeFromDesign;
  }

  /// <summary>
  /// Color definition of a work type.
  /// </summary>
  [JsonProperty]
  public ConfigObject<string> Color { get; set; } = new() { Value = "#FFFFFFFF" };

  [JsonProperty]
  public Dictionary<int, Layer> Layers { get; set; } = [];

  /// <summary>
  /// JSON.NET serializes this private property under the name "IconPathData". Reading it (on save)
  /// hands the resolved IconPathData and the raw value to SetImagePath and writes back whatever
  /// that call returns. Writing it (on load) runs the value through StringInterner before storing
  /// it.
  /// </summary>
  [JsonProperty("IconPathData", ObjectCreationHandling = ObjectCreationHandling.Replace)]
  private string? IconPathDataJson
  {
    get => ExternalResourceHandler.Data.SetImagePath(GetType().Name, ShortName, nameof(IconPathData), IconPathData, _iconPathDataJson);
    set => _iconPathDataJson = StringInterner.Instance.Intern(value);
  }

  /// <summary>
  /// Icon path definition in 'compressed graphics format'
  /// </summary>
  [JsonIgnore]
  public string? IconPathData
  {
    get
    {
      // The first read asks GetImagePath for data keyed by type name, ShortName and property name,
      // falling back on the raw JSON value. Setting IconPathDataJson later does not clear this
      // cache.
      if (_iconPathData == null)
      {
        _iconPathData = ExternalResourceHandler.Data.GetImagePath(GetType().Name, ShortName, nameof(IconPathData), _iconPathDataJson);
      }

      return _iconPathData;
    }

    set
    {
      // Assigning null clears the cache, so the next read resolves from the raw JSON value again.
      Set(ref _iconPathData, value);
    }
  }

  /// <summary>
  /// Application type for this work type.
  /// </summary>
  [JsonProperty]
  public Guid? ApplyType
  {
    get => _applyType;
    set => Set(ref _applyType, value);
  }

  /// <summary>
  /// Whether this worktype has an auto connector.
  /// </summary>
  [JsonProperty]
  public bool HasAutoConnector
  {
    get => _autoConnector;
    set => Set(ref _autoConnector, value);
  }

  /// <summary>
  /// Whether this work type can be connected to another work type.
  /// </summary>
  [JsonProperty]
  public bool IsConnectorPossible
  {
    get => _connectorPossible;
    set => Set(ref _connectorPossible, value);
  }

  [JsonProperty]
  public bool ToothShownMinimized
  {
    get => _toothShownMinimized;
    set => Set(ref _toothShownMinimized, value);
  }

  /// <summary>
  /// Whether an implant connection for this work type is possible or not.
  /// </summary>
  [JsonProperty]
  public bool IsImplantPossible
  {
    get => _implantPossible;
    set => Set(ref _implantPossible, value);
  }

  [JsonIgnore]
  public bool IsNestedWorktype
  {
    // Counts the pieces of ShortName split on a single space: "A B" gives 2, so true; "AB" gives
    // 1, so false. A null ShortName yields a null count, and null > 1 is false.
    get => ShortName?.Split([" "], StringSplitOptions.None).Count() > 1;
  }

  /// <summary>
  /// Whether this work type can be scanned seperately.
  /// </summary>
  [JsonProperty]
  public bool IsSeperateGingivaScanPossible
  {
    get => _seperateGingivaScanPossible;
    set => Set(ref _seperateGingivaScanPossible, value);
  }

  /// <summary>
  /// Unlike the other flags this defaults to true, and Reset restores true.
  /// </summary>
  private bool _excludeFromMultiDieMode = true;

  [JsonProperty]
  public bool ExcludeFromMultiDieMode
  {
    get => _excludeFromMultiDieMode;
    set => Set(ref _excludeFromMultiDieMode, value);
  }

  /// <summary>
  /// Whether a connector can pass through this work type.
  /// </summary>
  [JsonProperty]
  public bool ConnectorCanConnectThrough
  {
    get => _connectorCanConnectThrough;
    set => Set(ref _connectorCanConnectThrough, value);
  }

  /// <summary>
  /// Whether this work type requires an advanced module.
  /// </summary>
  [JsonProperty]
  public bool RequiresAdvancedModule
  {
    get => _requiresAdvancedModule;
    set => Set(ref _requiresAdvancedModule, value);
  }

  /// <summary>
  /// Whether this work type has a requirement to interact with the "antagonist" for collision detection.
  /// </summary>
  [JsonProperty]
  public bool AskForUnimax
  {
    get => _askForUnimax;
    set => Set(ref _askForUnimax, value);
  }

  /// <summary>
  /// Id of the main work type, for satelite work types it is the opposite, for main work types it is empty
  /// </summary>
  [JsonProperty]
  public Guid? Antagonist
  {
    get => _antagonist;
    set => Set(ref _antagonist, value);
  }

  /// <summary>
  /// whether this work type is hidden in the UI or not
  /// </summary>
  [JsonProperty]
  public bool IsHidden
  {
    get => _isHidden;
    set => Set(ref _isHidden, value);
  }

  /// <summary>
  /// whether this work type is based on an implant connection
  /// </summary>
  [JsonProperty]
  public bool IsImplantBased
  {
    get => _isImplantBased;
    set => Set(ref _isImplantBased, value);
  }

  /// <summary>
  /// List of connected work types
  /// </summary>
  [JsonProperty]
  public List<PropertyConnectedWorkType> ConnectedWorkTypes
  {
    get => _connectedWorkTypes;
    set => Set(ref _connectedWorkTypes, value);
  }

  /// <summary>
  /// Starts as an empty list, so a new instance never has a null ConnectedWorkTypes; the setter
  /// still accepts null.
  /// </summary>
  private List<PropertyConnectedWorkType> _connectedWorkTypes = [];
  /// <summary>
  /// Group of the work type.
  /// </summary>
  [JsonProperty]
  public Guid Group
  {
    get => _group;
    set => Set(ref _group, value);
  }

  [JsonProperty]
  public bool ExcludeFromDesign
  {
    get => _excludeFromDesign;
    set => Set(ref _excludeFromDesign, value);
  }

  [JsonIgnore]
  public Configuration? Configuration
  {
    get => _configuration;
    set => Set(ref _configuration, value);
  }

  /// <summary>
  /// A work type can only be saved once ShortName is neither null nor empty.
  /// </summary>
  [JsonIgnore]
  public override bool IsReadyForSave => !String.IsNullOrEmpty(ShortName);

  private Guid _group = Guid.Empty;

  /// <summary>
  /// Display name of the group
  /// </summary>
  [JsonIgnore]
  public string GroupName
  {
    // Returns the display name of the first group in Configuration whose Id equals Group. Returns
    // an empty string when Configuration is null or no group matches, for example when Group is
    // still Guid.Empty.
    get
    {
      if (Configuration == null)
      {
        return string.Empty;
      }

      WorkTypeGroup? wtg = Configuration.WorkTypeGroups.FirstOrDefault(x => x.Id == Group);
      return wtg != null ? wtg.DisplayNameMUL : string.Empty;
    }
  }

  /// <summary>
  /// Short name of the group
  /// </summary>
  [JsonIgnore]
  public string GroupShortName
  {
    // Same lookup as GroupName, but returns the group's ShortName. GetMaterialsAssociated uses it
    // as the sorting key, and it always reads this instance's Configuration.
    get
    {
      if (Configuration == null)
      {
        return string.Empty;
      }

      WorkTypeGroup? wtg = Configuration.WorkTypeGroups.FirstOrDefault(x => x.Id == Group);
      return wtg != null ? wtg.ShortName : string.Empty;
    }
  }

  private bool _hasTreatment;

  [JsonIgnore]
  public bool HasTreatment
  {
    get => _hasTreatment;
    set
    {
      // Set is called only when the value actually changes.
      if (value != _hasTreatment)
      {
        Set(ref _hasTreatment, value);
      }
    }
  }

  private bool _isLocked;

  [JsonIgnore]
  public bool IsLocked
  {
    get => _isLocked;
    set => Set(ref _isLocked, value);
  }

  /// <summary>
  /// Defaults to 999. The setter writes the field directly instead of going through Set.
  /// </summary>
  private int _orderNr = 999;

  [JsonIgnore]
  public int OrderNr
  {
    get => _orderNr;
    set => _orderNr = value;
  }

  /// <summary>
  /// Uses extConfig when one is given, otherwise Configuration; if both are null, the query throws.
  /// The join returns the Material objects held in config.Materials, not copies, so the loop sets
  /// WorkType, Configuration and OrderNr on those shared objects. A material linked twice appears
  /// twice. The list is first sorted by display name; the final OrderBy is stable, so materials
  /// with the same OrderNr keep display-name order. Example: A(2), B(2), C(1) sort to A, B, C and
  /// then to C, A, B. GroupShortName still comes from this instance's Configuration, even when
  /// extConfig is passed.
  /// </summary>
  public IEnumerable<Material> GetMaterialsAssociated(Configuration extConfig = null)
  {
    var config = extConfig != null ? extConfig : Configuration;
    List<Material> materials = (from material in config.Materials
                                join wtm in config.WorkTypeMaterials.Where(x => x.WorkTypeId == this.Id)
                                on material.Id equals wtm.MaterialId
                                select material).OrderBy(x => x.DisplayNameMUL).ToList();
    foreach (var material in materials)
    {
      material.WorkType = this;
      material.Configuration = config;
      material.OrderNr = config.Sortings.GetMaterialOrderNr(GroupShortName, ShortName, material.ShortName);
    }
    return materials.OrderBy(x => x.OrderNr);
  }

  /// <summary>
  /// Calling GetMaterialsAssociated(null) also stamps WorkType, Configuration and OrderNr on the
  /// linked materials as a side effect. The unlinked ones returned here are tagged with this work
  /// type and Configuration but keep their current OrderNr.
  /// </summary>
  public IEnumerable<Material> GetMaterialsNotAssociated()
  {
    // Collect the IDs of materials that are already assigned
    var assignedIds = new HashSet<Guid>(GetMaterialsAssociated(null).Select(x => x.Id));

    // Filter out the materials that are not in assignedIds
    var materialsNotAssociated = Configuration.Materials.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL).ToList();

    foreach (var item in materialsNotAssociated)
    {
      item.WorkType = this;
      item.Configuration = Configuration;
    }

    return materialsNotAssociated;
  }

  /// <summary>
  /// Unlike the other field getters, this one returns null rather than an empty list when
  /// Configuration is null. Passing a null or empty shortName keeps every field; otherwise the
  /// match ignores case. Each match is a new BooleanField copy that already holds the link row's
  /// DefaultValue, so the changes below do not touch Configuration's field objects.
  /// </summary>
  public IEnumerable<BooleanField> GetBooleanFieldsAssociated(EOverrideFilter filter = EOverrideFilter.All, Material material = null, string shortName = null)
  {
    if (Configuration == null)
      return null;

    List<BooleanField> fields = null;

    fields = (from field in Configuration.Fields.BooleanFields.Where(x => String.IsNullOrEmpty(shortName) || string.Equals(shortName, x.ShortName, StringComparison.OrdinalIgnoreCase))
                  join wtbf in Configuration.BooleanWorkTypeFields.Where(x => x.WorkTypeId == Id)
                  on field.Id equals wtbf.FieldId
                   select new BooleanField(field) { WorkTypeValue = wtbf.DefaultValue }).OrderBy(x => x.DisplayNameMUL).ToList();

    // Filters ordered below WorkType clear the work-type defaults just taken from the join, so
    // only the field's own defaults are left for ValueOverride to use.
    if (filter < EOverrideFilter.WorkType)
    {
      foreach (var field in fields)
      {
        field.WorkTypeValue = null;
      }
    }

    // Material-level defaults apply only for filters ordered above WorkType and only when the
    // material is linked to this work type; otherwise MaterialValue is left as the field copy has
    // it.
    if (material != null && filter > EOverrideFilter.WorkType)
    {
      var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
      if (wtm != null)
      {
        foreach (var field in fields)
        {
          var wtmf = Configuration.BooleanWorkTypeMaterialFields.FirstOrDefault(x => x.WorkTypeMaterialId == wtm.Id && x.FieldId == field.Id);
          if (wtmf != null)
          {
            field.MaterialValue = wtmf.DefaultValue;
          }
        }
      }
    }

    // Runs after all layers are set, so ApplicationValue reflects whatever ValueOverride derives
    // from the work-type and material values just assigned.
    foreach (var field in fields)
    {
      field.ApplicationValue = field.ValueOverride;
    }
    return fields;
  }

  /// <summary>
  /// Returns the original field objects from Configuration, not copies. The ID set is built
  /// immediately, but the Where/OrderBy runs only when the result is enumerated, against the field
  /// list as it is at that moment.
  /// </summary>
  public IEnumerable<BooleanField> GetBooleanFieldsNotAssociated()
  {
    // Collect the IDs of fields that are already assigned
    var assignedIds = new HashSet<Guid>(GetBooleanFieldsAssociated().Select(x => x.Id));

    // Filter out the fields that are not in assignedIds
    var fieldsNotAssociated = Configuration.Fields.BooleanFields.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL);

    return fieldsNotAssociated;
  }

  /// <summary>
  /// Has no Configuration null guard. Copies start without work-type defaults; those are added only
  /// for filters above Global.
  /// </summary>
  public IEnumerable<TextField> GetTextFieldsAssociated(EOverrideFilter filter = EOverrideFilter.All, Material material = null, string shortName = null)
  {
    List<TextField> fields = null;

    fields = (from field in Configuration.Fields.TextFields.Where(x => String.IsNullOrEmpty(shortName) || string.Equals(shortName, x.ShortName, StringComparison.OrdinalIgnoreCase))
                  join wttf in Configuration.TextWorkTypeFields.Where(x => x.WorkTypeId == Id)
                  on field.Id equals wttf.FieldId
                   select new TextField(field)).OrderBy(x => x.DisplayNameMUL).ToList();

    if (filter > EOverrideFilter.Global)
    {
      foreach (var field in fields)
      {
        // The stored default is matched by ShortName against the copy's own Choices, so
        // WorkTypeValue points at the copy's choice object. If no choice has that short name,
        // WorkTypeValue ends up null.
        TextWorkTypeField txField = Configuration.TextWorkTypeFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeId == Id);
        if (txField != null && txField.DefaultValue != null)
        {
          field.WorkTypeValue = field.Choices.FirstOrDefault(x => x.ShortName == txField.DefaultValue.ShortName);
        }
      }
    }

    if (material != null && filter > EOverrideFilter.WorkType)
    {
      var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
      if (wtm != null)
      {
        foreach (var field in fields)
        {
          var wtmf = Configuration.TextWorkTypeMaterialFields.FirstOrDefault(x => x.WorkTypeMaterialId == wtm.Id && x.FieldId == field.Id);
          if (wtmf != null)
          {
            // The material default is assigned as stored, without the ShortName match used for the
            // work-type default above.
            field.MaterialValue = wtmf.DefaultValue;
          }
        }
      }
    }

    foreach (var field in fields)
    {
      field.ApplicationValue = field.ValueOverride;
    }
    return fields;
  }

  public IEnumerable<TextField> GetTextFieldsNotAssociated()
  {
    // Collect the IDs of fields that are already assigned
    var assignedIds = new HashSet<Guid>(GetTextFieldsAssociated().Select(x => x.Id));

    // Filter out the fields that are not in assignedIds
    var fieldsNotAssociated = Configuration.Fields.TextFields.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL);

    return fieldsNotAssociated;
  }

  /// <summary>
  /// Works like GetTextFieldsAssociated, but matches work-type defaults against the copy's Options.
  /// </summary>
  public IEnumerable<NumericEnumerativeField> GetNumericEnumerativeFieldsAssociated(EOverrideFilter filter = EOverrideFilter.All, Material material = null, string shortName = null)
  {
    List<NumericEnumerativeField> fields = null;

    fields = (from field in Configuration.Fields.NumericEnumerativeFields.Where(x => String.IsNullOrEmpty(shortName) || string.Equals(shortName, x.ShortName, StringComparison.OrdinalIgnoreCase))
                join wttf in Configuration.NumericEnumerativeWorkTypeFields.Where(x => x.WorkTypeId == Id)
                on field.Id equals wttf.FieldId
                select new NumericEnumerativeField(field)).OrderBy(x => x.DisplayNameMUL).ToList();

    if (filter > EOverrideFilter.Global)
    {
      foreach (var field in fields)
      {
        NumericEnumerativeWorkTypeField txField = Configuration.NumericEnumerativeWorkTypeFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeId == Id);
        if (txField != null && txField.DefaultValue != null)
        {
          // When no option has the stored ShortName, WorkTypeValue ends up null.
          field.WorkTypeValue = field.Options.FirstOrDefault(x => x.ShortName == txField.DefaultValue.ShortName);
        }
      }
    }

    if (material != null && filter > EOverrideFilter.WorkType)
    {
      var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
      if (wtm != null)
      {
        foreach (var field in fields)
        {
          var wtmf = Configuration.NumericEnumerativeWorkTypeMaterialFields.FirstOrDefault(x => x.WorkTypeMaterialId == wtm.Id && x.FieldId == field.Id);
          if (wtmf != null)
          {
            field.MaterialValue = wtmf.DefaultValue;
          }
        }
      }
    }

    foreach (var field in fields)
    {
      field.ApplicationValue = field.ValueOverride;
    }
    return fields;
  }

  public IEnumerable<NumericEnumerativeField> GetNumericEnumerativeFieldsNotAssociated()
  {
    // Collect the IDs of fields that are already assigned
    var assignedIds = new HashSet<Guid>(GetNumericEnumerativeFieldsAssociated().Select(x => x.Id));

    // Filter out the fields that are not in assignedIds
    var fieldsNotAssociated = Configuration.Fields.NumericEnumerativeFields.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL);

    return fieldsNotAssociated;
  }

  /// <summary>
  /// The join copies the value, min, max and step size from the link row. Filters below WorkType
  /// clear all four, so only the field's own limits remain.
  /// </summary>
  public IEnumerable<NumericField> GetNumericFieldsAssociated(EOverrideFilter filter = EOverrideFilter.All, Material material = null, string shortName = null)
  {
    List<NumericField> fields = null;

    fields = (from field in Configuration.Fields.NumericFields.Where(x => String.IsNullOrEmpty(shortName) || string.Equals(shortName, x.ShortName, StringComparison.OrdinalIgnoreCase))
                  join wtnf in Configuration.NumericWorkTypeFields.Where(x => x.WorkTypeId == Id)
                  on field.Id equals wtnf.FieldId
                   select new NumericField(field) { WorkTypeValue = wtnf.DefaultValue, WorkTypeMaxValue = wtnf.MaxValue, WorkTypeMinValue = wtnf.MinValue, WorkTypeStepSize = wtnf.StepSize }).OrderBy(x => x.DisplayNameMUL).ToList();

    if (filter < EOverrideFilter.WorkType)
    {
      foreach (var field in fields)
      {
        field.WorkTypeValue = null;
        field.WorkTypeMinValue = null;
        field.WorkTypeMaxValue = null;
        field.WorkTypeStepSize = null;
      }
    }

    if (material != null && filter > EOverrideFilter.WorkType)
    {
      var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
      if (wtm != null)
      {
        foreach (var field in fields)
        {
          var wtmf = Configuration.NumericWorkTypeMaterialFields.FirstOrDefault(x => x.WorkTypeMaterialId == wtm.Id && x.FieldId == field.Id);
          if (wtmf != null)
          {
            // A material row overrides all four values together, including any that are null in
            // that row.
            field.MaterialValue = wtmf.DefaultValue;
            field.MaterialMaxValue = wtmf.MaxValue;
            field.MaterialMinValue = wtmf.MinValue;
            field.MaterialStepSize = wtmf.StepSize;
          }
        }
      }
    }

    foreach (var field in fields)
    {
      field.ApplicationValue = field.ValueOverride;
    }
    return fields;
  }

  public IEnumerable<NumericField> GetNumericFieldsNotAssociated()
  {
    // Collect the IDs of fields that are already assigned
    var assignedIds = new HashSet<Guid>(GetNumericFieldsAssociated().Select(x => x.Id));

    // Filter out the fields that are not in assignedIds
    var fieldsNotAssociated = Configuration.Fields.NumericFields.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL);

    return fieldsNotAssociated;
  }

  /// <summary>
  /// Works like GetTextFieldsAssociated, but matches work-type defaults against the copy's
  /// Profiles.
  /// </summary>
  public IEnumerable<ProfileField> GetProfileFieldsAssociated(EOverrideFilter filter = EOverrideFilter.All, Material material = null, string shortName = null)
  {
    List<ProfileField> fields = null;

    fields = (from field in Configuration.Fields.ProfileFields.Where(x => String.IsNullOrEmpty(shortName) || string.Equals(shortName, x.ShortName, StringComparison.OrdinalIgnoreCase))
                  join wttf in Configuration.ProfileWorkTypeFields.Where(x => x.WorkTypeId == Id)
                  on field.Id equals wttf.FieldId
                   select new ProfileField(field)).OrderBy(x => x.DisplayNameMUL).ToList();

    if (filter > EOverrideFilter.Global)
    {
      foreach (var field in fields)
      {
        ProfileWorkTypeField txField = Configuration.ProfileWorkTypeFields.FirstOrDefault(x => x.FieldId == field.Id && x.WorkTypeId == Id);
        if (txField != null && txField.DefaultValue != null)
        {
          // When no profile has the stored ShortName, WorkTypeValue ends up null.
          field.WorkTypeValue = field.Profiles.FirstOrDefault(x => x.ShortName == txField.DefaultValue.ShortName);
        }
      }
    }

    if (material != null && filter > EOverrideFilter.WorkType)
    {
      var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
      if (wtm != null)
      {
        foreach (var field in fields)
        {
          var wtmf = Configuration.ProfileWorkTypeMaterialFields.FirstOrDefault(x => x.WorkTypeMaterialId == wtm.Id && x.FieldId == field.Id);
          if (wtmf != null)
          {
            field.MaterialValue = wtmf.DefaultValue;
          }
        }
      }
    }

    foreach (var field in fields)
    {
      field.ApplicationValue = field.ValueOverride;
    }
    return fields;
  }

  public IEnumerable<ProfileField> GetProfileFieldsNotAssociated()
  {
    // Collect the IDs of fields that are already assigned
    var assignedIds = new HashSet<Guid>(GetProfileFieldsAssociated().Select(x => x.Id));

    // Filter out the fields that are not in assignedIds
    var fieldsNotAssociated = Configuration.Fields.ProfileFields.Where(x => !assignedIds.Contains(x.Id)).OrderBy(x => x.DisplayNameMUL);

    return fieldsNotAssociated;
  }

  public IEnumerable<TreatmentParameter> GetTreatmentParameters()
  {
    // Returns Configuration's whole list unfiltered, so every work type gets the same parameters.
    return Configuration.TreatmentParameters;
  }

  /// <summary>
  /// Replaces the first existing link for this work type and material with a new row that has a
  /// fresh Id. Per-material field defaults stored against the old row's Id therefore no longer
  /// match the WorkTypeMaterialId lookups in the field getters. Passing serialize = false lets a
  /// caller batch several changes; the DefaultValue attribute is metadata only, and the real
  /// default comes from "= true".
  /// </summary>
  public void AddWorkTypeMaterial(Material material, Configuration extConfig = null, [System.ComponentModel.DefaultValue(true)] bool serialize = true)
  {
    Configuration config = extConfig != null ? extConfig : Configuration;
    var oldMaterial = config.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);

    if (oldMaterial != null)
    {
      config.WorkTypeMaterials.Remove(oldMaterial);
    }

    var workTypeMaterial = new WorkTypeMaterial
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      MaterialId = material.Id
    };

    config.WorkTypeMaterials.Add(workTypeMaterial);

    if (serialize)
    {
      config.TriggerSerializeNoWait();
    }
  }

  public void RemoveWorkTypeMaterial(Material material)
  {
    var wtm = Configuration.WorkTypeMaterials.FirstOrDefault(x => x.WorkTypeId == Id && x.MaterialId == material.Id);
    if (wtm != null)
    {
      Configuration.WorkTypeMaterials.Remove(wtm);
    }
    // Serialization is triggered even when no link was found, unlike the field Remove methods.
    Configuration.TriggerSerializeNoWait();
  }

  /// <summary>
  /// Does nothing if the field is already linked. The new row has no default value set here.
  /// </summary>
  public void AddBooleanField(BooleanField field)
  {
    if (ContainsBooleanField(field.Id))
      return;

    var wtbf = new BooleanWorkTypeField
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      FieldId = field.Id,
    };

    Configuration.BooleanWorkTypeFields.Add(wtbf);
    Configuration.TriggerSerializeNoWait();
  }

  public bool ContainsBooleanField(Guid fieldId)
  {
    return Configuration.BooleanWorkTypeFields.Any(x => x.FieldId == fieldId && x.WorkTypeId == Id);
  }

  /// <summary>
  /// Removes only the first matching row and serializes only when something was removed.
  /// </summary>
  public void RemoveBooleanField(Guid fieldId)
  {
    var wtbf = Configuration.BooleanWorkTypeFields.FirstOrDefault(x => x.FieldId == fieldId && x.WorkTypeId == Id);
    if (wtbf != null)
    {
      Configuration.BooleanWorkTypeFields.Remove(wtbf);
      Configuration.TriggerSerializeNoWait();
    }

  }

  /// <summary>
  /// Does nothing if the field is already linked, as AddBooleanField does.
  /// </summary>
  public void AddNumericEnumerativeField(NumericEnumerativeField field)
  {
    if (ContainsNumericEnumerativeField(field.Id))
      return;

    var wtnf = new NumericEnumerativeWorkTypeField
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      FieldId = field.Id,
    };

    Configuration.NumericEnumerativeWorkTypeFields.Add(wtnf);
    Configuration.TriggerSerializeNoWait();
  }

  public bool ContainsNumericEnumerativeField(Guid fieldId)
  {
    return Configuration.NumericEnumerativeWorkTypeFields.Any(x => x.FieldId == fieldId && x.WorkTypeId == Id);
  }

  public void RemoveNumericEnumerativeField(Guid fieldId)
  {
    var wtnf = Configuration.NumericEnumerativeWorkTypeFields.FirstOrDefault(x => x.FieldId == fieldId && x.WorkTypeId == Id);
    if (wtnf != null)
    {
      Configuration.NumericEnumerativeWorkTypeFields.Remove(wtnf);
      Configuration.TriggerSerializeNoWait();
    }
  }

  /// <summary>
  /// Does nothing if the field is already linked; min, max, step and default are left unset on the
  /// new row.
  /// </summary>
  public void AddNumericField(NumericField field)
  {
    if (ContainsNumericField(field.Id))
      return;

    var wtnf = new NumericWorkTypeField
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      FieldId = field.Id,
    };

    Configuration.NumericWorkTypeFields.Add(wtnf);
    Configuration.TriggerSerializeNoWait();
  }

  public bool ContainsNumericField(Guid fieldId)
  {
    return Configuration.NumericWorkTypeFields.Any(x => x.FieldId == fieldId && x.WorkTypeId == Id);
  }

  public void RemoveNumericField(Guid fieldId)
  {
    var wtnf = Configuration.NumericWorkTypeFields.FirstOrDefault(x => x.FieldId == fieldId && x.WorkTypeId == Id);
    if (wtnf != null)
    {
      Configuration.NumericWorkTypeFields.Remove(wtnf);
      Configuration.TriggerSerializeNoWait();
    }
  }

  /// <summary>
  /// Does nothing if the field is already linked, as the other Add methods do.
  /// </summary>
  public void AddTextField(TextField field)
  {
    if (ContainsTextField(field.Id))
      return;

    var wttf = new TextWorkTypeField
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      FieldId = field.Id,
    };

    Configuration.TextWorkTypeFields.Add(wttf);
    Configuration.TriggerSerializeNoWait();
  }

  public bool ContainsTextField(Guid fieldId)
  {
    return Configuration.TextWorkTypeFields.Any(x => x.FieldId == fieldId && x.WorkTypeId == Id);
  }

  public void RemoveTextField(Guid fieldId)
  {
    var wttf = Configuration.TextWorkTypeFields.FirstOrDefault(x => x.FieldId == fieldId && x.WorkTypeId == Id);
    if (wttf != null)
    {
      Configuration.TextWorkTypeFields.Remove(wttf);
      Configuration.TriggerSerializeNoWait();
    }
  }


  /// <summary>
  /// Unlike the other Add methods, any existing link is removed and replaced, so re-adding a
  /// profile field drops that row's stored default. In that case serialization is triggered twice.
  /// </summary>
  public void AddProfileField(ProfileField field)
  {
    RemoveProfileField(field.Id);

    var wtpf = new ProfileWorkTypeField
    {
      Id = Guid.NewGuid(),
      WorkTypeId = Id,
      FieldId = field.Id,
    };

    Configuration.ProfileWorkTypeFields.Add(wtpf);
    Configuration.TriggerSerializeNoWait();
  }

  public void RemoveProfileField(Guid fieldId)
  {
    var wtpf = Configuration.ProfileWorkTypeFields.FirstOrDefault(x => x.FieldId == fieldId && x.WorkTypeId == Id);
    if (wtpf != null)
    {
      Configuration.ProfileWorkTypeFields.Remove(wtpf);
      Configuration.TriggerSerializeNoWait();
    }
  }

 

  /// <summary>
  /// Reads connections from the instance stored in Configuration with the same Id, which may be a
  /// different object than this one. Returns an empty list if that instance is not found or if this
  /// work type is itself implant-based. Otherwise lists the other implant-based work types in
  /// Configuration.WorkTypes that are not yet connected; the result is evaluated lazily.
  /// </summary>
  public IEnumerable<WorkType> GetImplantBasedWorkTypesAvailable()
  {
    var instance = Configuration.GetWorkTypes().FirstOrDefault(x => x.Id == Id);
    if (instance == null)
      return new List<WorkType>();

    var assignedIds = new HashSet<Guid>(instance.ConnectedWorkTypes.Select(x => x.WorkTypeId).Distinct());

    if (IsImplantBased)
      return new List<WorkType>();

    return Configuration.WorkTypes.Where(x => x.IsImplantBased && x.Id != this.Id && !assignedIds.Contains(x.Id));
  }

  public IEnumerable<PropertyConnectedWorkType> GetImplantBasedWorkTypesAssigned()
  {
    var instance = Configuration.GetWorkTypes().FirstOrDefault(x => x.Id == Id);
    if (instance == null)
      return new List<PropertyConnectedWorkType>();
    // Returns the stored instance's own list, not a copy, so changing the result changes
    // Configuration.
    return instance.ConnectedWorkTypes ?? new List<PropertyConnectedWorkType>();
  }

  /// <summary>
  /// Works in the opposite direction: for an implant-based work type, lists the non-implant work
  /// types whose ConnectedWorkTypes do not yet reference this Id, sorted by display name.
  /// </summary>
  public IEnumerable<WorkType> GetNotImplantBasedWorkTypesAvailable()
  {
    if (!IsImplantBased)
      return new List<WorkType>();

    return Configuration.GetWorkTypes().
      Where(x => x.Id != Id && !x.IsImplantBased && !x.ConnectedWorkTypes.Any(y => y.WorkTypeId == Id)).OrderBy(x => x.DisplayNameMUL);
  }

  /// <summary>
  /// Connections are stored on the non-implant side, so this searches every non-implant work type
  /// for an entry pointing at this Id. For each owner it builds a new entry describing that owner,
  /// with its name and Id plus the ConnectType, and leaves Id unset. Editing these entries does not
  /// change Configuration, and only the first connection per owner is used.
  /// </summary>
  public IEnumerable<PropertyConnectedWorkType> GetNotImplantBasedWorkTypesAssigned()
  {
    if (!IsImplantBased)
      return new List<PropertyConnectedWorkType>();
    var wtypesWithoutImplants = Configuration.GetWorkTypes().
      Where(x => x.Id != this.Id && !x.IsImplantBased);
    var newlist = new List<PropertyConnectedWorkType>();
    foreach (var wtype in wtypesWithoutImplants)
    {
      var wt = wtype.ConnectedWorkTypes.FirstOrDefault(x => x.WorkTypeId == Id);
      if (wt != null)
      {
        newlist.Add(new PropertyConnectedWorkType
        {
          ConnectType = wt.ConnectType,
          ShortName = wtype.ShortName,
          DisplayName = wtype.DisplayName,
          WorkTypeId = wtype.Id
        });
      }
    }

    return newlist;
  }
  /// <summary>
  /// Changes the instance stored in Configuration, not necessarily this object. The dictionary is
  /// assigned by reference and only when the stored Layers is not null. Serialization is triggered
  /// whenever the instance is found, even if nothing was replaced.
  /// </summary>
  public void ReplaceLayersToWorkType(Dictionary<int, Layer> newLayers)
  {
    if (newLayers == null)
      return;

    var toChange = Configuration.WorkTypes.FirstOrDefault(x => x.Id == Id);
    if (toChange != null)
    {
      if (toChange.Layers != null)
      {
        toChange.Layers = newLayers;
      }
      Configuration.TriggerSerializeNoWait();
    }
  }
  public void RemoveLayersFromWorkType()
  {
    var toChange = Configuration.WorkTypes.FirstOrDefault(x => x.Id == Id);
    if (toChange != null)
    {
      // Assigns a new empty dictionary instead of clearing the old one, so any other holder of the
      // old dictionary keeps its entries.
      toChange.Layers = [];
      Configuration.TriggerSerializeNoWait();
    }
  }

  /// <summary>
  /// Does nothing unless the argument is implant-based. There is no duplicate check, so two calls
  /// add two entries. Translations are added one by one to the new entry's collection, and the
  /// translation objects themselves are shared. If the stored instance is not found, the entry is
  /// built and then discarded.
  /// </summary>
  public void AddConnectedWorkType(WorkType implantBasedWorkType)
  {
    PropertyConnectedWorkType? newPropertyConnectedWorkType = null;
    if (implantBasedWorkType.IsImplantBased)
    {
      // this is the original work type that needs to be changed
      var toChange = Configuration.WorkTypes.FirstOrDefault(x => x.Id == Id);

      newPropertyConnectedWorkType = new PropertyConnectedWorkType
      {
        Id = Guid.NewGuid(),
        WorkTypeId = implantBasedWorkType.Id,
        ShortName = implantBasedWorkType.ShortName,
        DisplayName = implantBasedWorkType.DisplayName,
      };
      foreach (var translation in implantBasedWorkType.Translations)
      {
        newPropertyConnectedWorkType.Translations.Add(translation);
      }

      if (toChange != null)
      {
        toChange.ConnectedWorkTypes.Add(newPropertyConnectedWorkType);
        Configuration.TriggerSerializeNoWait();
      }
    }
  }

  public void RemoveConnectedWorkType(PropertyConnectedWorkType workType)
  {
    if (workType != null)
    {
      var toChange = Configuration.WorkTypes.FirstOrDefault(x => x.Id == Id);
      if (toChange == null)
        return;

      // Matches by the connected WorkTypeId, not the entry Id, and removes only the first match.
      var connections = toChange.ConnectedWorkTypes.FirstOrDefault(x => x.WorkTypeId == workType.WorkTypeId);
      if (connections != null)
      {
        toChange.ConnectedWorkTypes.Remove(connections);
        Configuration.TriggerSerializeNoWait();
      }
    }
  }
  public bool IsWorkTypeConnected(WorkType workType)
  {
    // If both are implant-based or both are not, the XOR is false, so there can be no connection
    // and the method returns false.
    if (!(IsImplantBased ^ workType.IsImplantBased))
      return false;

    // Connections live only on the non-implant side, so the list checked is that work type's.
    // Example: this is implant-based A, and non-implant B lists A.Id, so the result is true. These
    // lists are read from the objects passed in, not from the stored instances.
    if (IsImplantBased)
    {
      var assignedIds = new HashSet<Guid>(workType.ConnectedWorkTypes.Select(x => x.WorkTypeId));
      return assignedIds.Contains(Id);
    }
    else
    {
      var assignedIds = new HashSet<Guid>(ConnectedWorkTypes.Select(x => x.WorkTypeId));
      return assignedIds.Contains(workType.Id);
    }
  }
  /// <summary>
  /// Copies base data first, then the work-type members if destination is a WorkType. Configuration
  /// and ConnectedWorkTypes are shared by reference, while Color is copied by value. IconPathData
  /// is set after the raw string, so the destination's cache holds the source's resolved icon;
  /// reading the source's IconPathData may resolve it first.
  /// </summary>
  public override void CopyTo(ConfigObject<string> destination)
  {
    base.CopyTo(destination);

    if (destination is WorkType wt)
    {
      wt.Group = Group;
      wt.IconPathDataJson = _iconPathDataJson;
      wt.IconPathData = IconPathData;
      wt.Configuration = Configuration;
      Color.CopyTo(wt.Color);
      wt.ApplyType = ApplyType;
      wt.HasAutoConnector = HasAutoConnector;
      wt.IsConnectorPossible = IsConnectorPossible;
      wt.IsImplantPossible = IsImplantPossible;
      wt.IsSeperateGingivaScanPossible = IsSeperateGingivaScanPossible;
      wt.ExcludeFromMultiDieMode = ExcludeFromMultiDieMode;
      wt.RequiresAdvancedModule = RequiresAdvancedModule;
      wt.ConnectorCanConnectThrough = ConnectorCanConnectThrough;
      wt.IsHidden = IsHidden;
      wt.Antagonist = Antagonist;
      wt.AskForUnimax = AskForUnimax;
      wt.IsImplantBased = IsImplantBased;
      wt.ToothShownMinimized = ToothShownMinimized;
      wt.ConnectedWorkTypes = ConnectedWorkTypes;
      wt.ExcludeFromDesign = ExcludeFromDesign;

      // Takes a snapshot before clearing, so that copying an object onto itself does not empty the
      // source before it is read. The Layer values are shared, not cloned.
      var layers = Layers.ToList();
      wt.Layers.Clear();
      foreach (var l in layers)
      {
        wt.Layers.AddOrReplace(l.Key, l.Value);
      }
    }
  }

  public void UpdateIconPathDataJson()
  {
    // Moves the resolved icon data into the raw JSON value, passing it through StringInterner, so
    // the next save hands SetImagePath the same value as both the resolved and the raw icon.
    IconPathDataJson = IconPathData;
  }


  /// <summary>
  /// Restores the field defaults, including ExcludeFromMultiDieMode = true and ApplyType =
  /// Guid.Empty. Nulling the raw icon and then the cache makes the next IconPathData read resolve
  /// afresh. Layers, HasTreatment, IsLocked and OrderNr are left unchanged.
  /// </summary>
  public override void Reset()
  {
    base.Reset();
    Color.Value = "#FFFFFFFF";
    IconPathDataJson = null;
    IconPathData = null;
    ApplyType = Guid.Empty;
    HasAutoConnector = false;
    IsConnectorPossible = false;
    IsImplantPossible = false;
    IsSeperateGingivaScanPossible = false;
    ExcludeFromMultiDieMode = true;
    ConnectorCanConnectThrough = false;
    RequiresAdvancedModule = false;
    Group = Guid.Empty;
    AskForUnimax = false;
    Antagonist = null;
    IsHidden = false;
    Configuration = null;
    IsImplantBased = false;
    ToothShownMinimized = false;
    ExcludeFromDesign = false;
    ConnectedWorkTypes = [];
  }
}
