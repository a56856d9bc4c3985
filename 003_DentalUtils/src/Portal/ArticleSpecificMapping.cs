/*
 * Holds one editable, JSON-serialized mapping row whose properties are all created in the
 * constructor, each keyed through UID with its own name. Most editable properties share the local
 * ValueChanged callback, so a change to any of them raises the Modified flag. DefaultArticleID,
 * DefaultArticle and Modified itself are built without that callback and do not flag the row.
 * Delete is wired like the other editable properties, so marking a row for deletion also marks it
 * modified.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class ArticleSpecificMapping : MVVM.PropertyChangedBase
{
    public ArticleSpecificMapping() {
        // The signature matches what UIPropertyCA accepts, and both arguments are ignored. It
        // reads Modified when it runs, not when it is created, so it relies on Modified (assigned
        // last) being set before any value changes.
        void ValueChanged(bool enforce, IProperty self) {
            Modified.Set(true);
        }
        DefaultArticleID = new UIPropertyS<Guid>(UID(nameof(DefaultArticleID)));
        DefaultArticle = new UIPropertyC<string>(UID(nameof(DefaultArticle)));
        Geometry = new UIPropertyC<string>(UID(nameof(Geometry)), new UIPropertyCA<string>(ValueChanged));
        // Color alone gets an explicit default of an empty string; Geometry is given the callback
        // but no default.
        Color = new UIPropertyC<string>(UID(nameof(Color)), new UIPropertyCA<string>(ValueChanged, defaultValue: ""));
        MinCount = new UIPropertyN<int>(UID(nameof(MinCount)), new UIPropertyCA<int?>(ValueChanged));
        MaxCount = new UIPropertyN<int>(UID(nameof(MaxCount)), new UIPropertyCA<int?>(ValueChanged));
        MinGeo = new UIPropertyN<int>(UID(nameof(MinGeo)), new UIPropertyCA<int?>(ValueChanged));
        MaxGeo = new UIPropertyN<int>(UID(nameof(MaxGeo)), new UIPropertyCA<int?>(ValueChanged));
        Article1ID = new UIPropertyN<Guid>(UID(nameof(Article1ID)), new UIPropertyCA<Guid?>(ValueChanged));
        Article2ID = new UIPropertyN<Guid>(UID(nameof(Article2ID)), new UIPropertyCA<Guid?>(ValueChanged));
        Article3ID = new UIPropertyN<Guid>(UID(nameof(Article3ID)), new UIPropertyCA<Guid?>(ValueChanged));
        Article4ID = new UIPropertyN<Guid>(UID(nameof(Article4ID)), new UIPropertyCA<Guid?>(ValueChanged));
        Article5ID = new UIPropertyN<Guid>(UID(nameof(Article5ID)), new UIPropertyCA<Guid?>(ValueChanged));
        Delete = new UIPropertyS<bool>(UID(nameof(Delete)), new UIPropertyCA<bool>(ValueChanged));
        Modified = new UIPropertyS<bool>(UID(nameof(Modified)));
    }

    [JsonProperty] public UIPropertyS<Guid>   DefaultArticleID { get; }
    [JsonProperty] public UIPropertyC<string> DefaultArticle { get; }
    [JsonProperty] public UIPropertyC<string> Geometry { get; }
    [JsonProperty] public UIPropertyC<string> Color { get; }
    [JsonProperty] public UIPropertyN<int>    MinCount { get; }
    [JsonProperty] public UIPropertyN<int>    MaxCount { get; }
    [JsonProperty] public UIPropertyN<int>    MinGeo { get; }
    [JsonProperty] public UIPropertyN<int>    MaxGeo { get; }
    [JsonProperty] public UIPropertyN<Guid>   Article1ID { get; }
    [JsonProperty] public UIPropertyN<Guid>   Article2ID { get; }
    [JsonProperty] public UIPropertyN<Guid>   Article3ID { get; }
    [JsonProperty] public UIPropertyN<Guid>   Article4ID { get; }
    [JsonProperty] public UIPropertyN<Guid>   Article5ID { get; }
    [JsonProperty] public UIPropertyS<bool>   Delete { get; }
    [JsonProperty] public UIPropertyS<bool>   Modified { get; }
}
