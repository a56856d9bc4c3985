/*
 * Holds an automatic order-forwarding setting as JSON-serialized properties: an active flag, a UTC
 * time window and a target contact.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class AutoOrderForward : PropertyChangedBase
{
    /// <summary>
    /// FromDate and UntilDate are kept out of JSON and are not linked to FromUTC or UntilUTC
    /// anywhere in this class, so any conversion between them happens elsewhere.
    /// </summary>
    [JsonIgnore]   public readonly UIPropertyS<DateTime> FromDate;
    [JsonIgnore]   public readonly UIPropertyS<DateTime> UntilDate;

    public AutoOrderForward() {
        IsActive = new UIPropertyS<bool>(UID(nameof(IsActive)));
        FromUTC  = new UIPropertyS<DateTime>(UID(nameof(FromUTC)));
        UntilUTC = new UIPropertyS<DateTime>(UID(nameof(UntilUTC)));
        ContactID = new UIPropertyN<Guid>(UID(nameof(ContactID)));
        FromDate  = new UIPropertyS<DateTime>(UID(nameof(FromDate)));
        UntilDate = new UIPropertyS<DateTime>(UID(nameof(UntilDate)));
    }
    [JsonProperty] public UIPropertyS<bool>     IsActive { get; }
    [JsonProperty] public UIPropertyS<DateTime> FromUTC { get; }
    [JsonProperty] public UIPropertyS<DateTime> UntilUTC { get; }
    [JsonProperty] public UIPropertyN<Guid>     ContactID { get; }
}
