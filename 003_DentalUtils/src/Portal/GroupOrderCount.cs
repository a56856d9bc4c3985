/*
 * Holds a serialized count of orders tied to a creation time.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class GroupOrderCount : PropertyChangedBase, IDifferential
{
    [JsonProperty] public UIPropertyS<DateTime> CreatedUTC { get; set; } = null!;

    [JsonProperty] public UIPropertyS<int> NumberOfOrders { get; set; } = null!;

    public GroupOrderCount() {
        CreatedUTC      = new UIPropertyS<DateTime>(UID(nameof(CreatedUTC)));
        NumberOfOrders  = new UIPropertyS<int>(UID(nameof(NumberOfOrders)));
    }
    /// <summary>
    /// Always returns false, so these counts are never treated as deleted for IDifferential
    /// purposes.
    /// </summary>
    public bool IsDeleted() {
        return false;
    }
}
