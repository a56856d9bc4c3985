/*
 * ToothImplantInfo holds the implant data for one tooth. It stores five serialized properties and
 * three JsonIgnore display values, which UIAutoCompute derives from the stored ones.
 * OrderImplantInfo collects these in a list alongside a version string that defaults to "1", and
 * it serializes itself with Newtonsoft. Only the stored fields reach the JSON output.
 */
using System.Collections.Generic;
using System.IO;
using Dental.Utils.BrandManagement;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using File = System.IO.File;

namespace Dental.Utils.Portal;

public class ToothImplantInfo : MVVM.PropertyChangedBase
{
    /// <summary>
    /// Shows a resource text for "not defined" when DisplayName is null or empty, and the name
    /// itself otherwise.
    /// </summary>
    [JsonIgnore]
    public readonly UIPropertyC<string> UIDisplayName;

    [JsonIgnore]
    public readonly UIPropertyN<decimal> ModelImplantLabAnalogOffsetHorizontalMM;

    [JsonIgnore]
    public readonly UIPropertyC<string> ScrewAngulationUI;

    [JsonProperty]
    public UIPropertyS<int> ToothNumber { get; }

    [JsonProperty]
    public UIPropertyC<string> GeoName { get; }

    [JsonProperty]
    public UIPropertyC<string> DisplayName { get; }

    /// <summary>
    /// A UIPropertyN value that can be null, as the conversion below checks.
    /// </summary>
    [JsonProperty]
    public UIPropertyN<int> ModelImplantLabAnalogOffsetHorizontal { get; }

    [JsonProperty]
    public UIPropertyS<EScrewAngulation> ScrewAngulation { get; }


    [JsonConstructor]
    public ToothImplantInfo()
    {
        ToothNumber = new UIPropertyS<int>(UID(nameof(ToothNumber)));
        GeoName = new UIPropertyC<string>(UID(nameof(GeoName)));
        DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)));
        ModelImplantLabAnalogOffsetHorizontal = new UIPropertyN<int>(UID(nameof(ModelImplantLabAnalogOffsetHorizontal)));
        ScrewAngulation = new UIPropertyS<EScrewAngulation>(UID(nameof(ScrewAngulation)));

        // The derived properties are built after their sources because UIAutoCompute.Get receives
        // those source instances.
        UIDisplayName = new(UID(nameof(UIDisplayName)), UIAutoCompute.Get(DisplayName, (d) => string.IsNullOrEmpty(d) ? Resources.GetString("ImplantInfo_Text_NotDefined") : d));
        // The stored offset is an integer in thousandths of a millimetre, so 1250 becomes 1.250
        // mm. Null stays null.
        ModelImplantLabAnalogOffsetHorizontalMM = new(UID(nameof(ModelImplantLabAnalogOffsetHorizontalMM)), UIAutoCompute.Get(ModelImplantLabAnalogOffsetHorizontal, (o) => o is null ? (decimal?)null : (decimal)o / 1000.0m));
        // None becomes an empty string. Any other value looks up the resource key
        // "ScrewAngulation_" followed by the enum name.
        ScrewAngulationUI = new(UID(nameof(ScrewAngulationUI)), UIAutoCompute.Get(ScrewAngulation, (s) => s != EScrewAngulation.None ? Resources.GetString($"ScrewAngulation_{ScrewAngulation.Value}") : string.Empty));
    }
}



public class OrderImplantInfo : MVVM.PropertyChangedBase
{
    [JsonProperty]
    public Property<string> Version { get; }

    /// <summary>
    /// Created empty in the constructor and get-only, so callers add entries to this instance.
    /// </summary>
    [JsonProperty]
    public List<ToothImplantInfo> ImplantList { get; }

    [JsonConstructor]
    public OrderImplantInfo()
    {
        ImplantList = new List<ToothImplantInfo>();
        // The wrapped PropertyCA has no validator and starts at "1".
        Version = new(new PropertyCA<string>(validator: null, defaultValue: "1"));
    }

    /// <summary>
    /// Writes Version and the implant list. Each ToothImplantInfo contributes only its JsonProperty
    /// members.
    /// </summary>
    public string JSON() => JsonConvert.SerializeObject(this);

}
