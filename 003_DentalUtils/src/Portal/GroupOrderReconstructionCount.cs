/*
 * Holds a serialized count of products for one reconstruction value at a creation time.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class GroupOrderReconstructionCount : PropertyChangedBase, IDifferential
{
    /// <summary>
    /// The null! initializers only silence nullable warnings; the constructor assigns every
    /// property.
    /// </summary>
    [JsonProperty] public UIPropertyS<DateTime> CreatedUTC { get; set; } = null!;

    [JsonProperty] public UIPropertyC<string> Reconstruction { get; set; } = null!;
        
    [JsonProperty] public UIPropertyS<int> NumberOfProducts { get; set; } = null!;

    public GroupOrderReconstructionCount() {
        CreatedUTC        = new UIPropertyS<DateTime>(UID(nameof(CreatedUTC)));
        Reconstruction    = new UIPropertyC<string>(UID(nameof(Reconstruction)));
        NumberOfProducts  = new UIPropertyS<int>(UID(nameof(NumberOfProducts)));
    }
    /// <summary>
    /// Always returns false, so these rows are never reported as deleted.
    /// </summary>
    public bool IsDeleted() {
        return false;
    }
}
