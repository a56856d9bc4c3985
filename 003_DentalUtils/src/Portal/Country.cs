/*
 * Pairs a country ID with a name; the static Empty instance is a placeholder holding Guid.Empty
 * and "---".
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class Country : MVVM.PropertyChangedBase
{
    [JsonPropertyAttribute]
    public UIPropertyS<Guid>    ID { get; }
    [JsonPropertyAttribute]
    public UIPropertyC<string>  Name { get; }
    public static Country Empty;
    static Country() {
        Empty = new Country();
        Empty.ID.Set(Guid.Empty);
        Empty.Name.Set("---");
    }
    public Country() {
        // Only ID is flagged Uncopyable; Name has no such flag.
        ID   = new UIPropertyS<Guid>(UID(nameof(ID))){Uncopyable = true};
        Name = new UIPropertyC<string>(UID(nameof(Name)));
    }
}
