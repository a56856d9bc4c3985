/*
 * Describes a shipping carrier as JSON-serialized properties, plus an Initials value derived from
 * Name. The copy constructor first builds fresh properties through the default constructor and
 * then copies the source into them. IsDeleted exposes the Deleted flag for the IDifferential
 * contract.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class Carrier : PropertyChangedBase, IDifferential
{
    public Carrier(){
        ID           = new UIPropertyS<Guid>(UID(nameof(ID)));
        Deleted      = new UIPropertyS<bool>(UID(nameof(Deleted)));
        Name         = new UIPropertyC<string>(UID(nameof(Name)));
        TrackingUrl  = new UIPropertyC<string>(UID(nameof(TrackingUrl)));
        IsDefault    = new UIPropertyS<bool>(UID(nameof(IsDefault)));
        IsDefaultExpress = new UIPropertyS<bool>(UID(nameof(IsDefaultExpress)));

        // Returns the first character upper-cased, so "ups" gives "U"; null, empty or
        // whitespace-only names give an empty string.
        string ComputeInitials(string? name) {
            var res = string.Empty;

            if (!string.IsNullOrWhiteSpace(name))
                res = name[0..1].ToUpper();

            return res;
        }
        Initials = new UIPropertyC<string>(UID(nameof(Initials)), UIAutoCompute.Get<string, string>(Name, ComputeInitials));
    }
    public Carrier(Carrier data) : this(){
        data.CopyTo(this);
    }

    [JsonProperty]
    public UIPropertyS<Guid>    ID { get; }
    public bool IsDeleted() => Deleted.Value;
    [JsonProperty]
    public UIPropertyS<bool>    Deleted { get; }
    [JsonProperty]
    public UIPropertyC<string>  Name { get; }
    [JsonProperty]
    public UIPropertyC<string>  TrackingUrl { get; }
    [JsonProperty]
    public UIPropertyS<bool>    IsDefault { get; }
    [JsonProperty]
    public UIPropertyS<bool>    IsDefaultExpress { get; }
    /// <summary>
    /// Not serialized because it is derived from Name.
    /// </summary>
    [JsonIgnore]
    public UIPropertyC<string>  Initials { get; }

    public override string ToString() => Name.Value;
}
