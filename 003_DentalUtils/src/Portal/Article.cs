/*
 * Represents a portal article identified by a Guid and a product ID, both managed properties, and
 * takes part in search only through its product ID.
 */
namespace Dental.Utils.Portal;

using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Newtonsoft.Json;

public class Article : PropertyChangedBase, IDirectSearchable
{
    public static String DESIGN_MATERIAL = "#Design";
    public static String BULK_RECONSTRUCTIONTYPE = "#Bulk";
    public static String THIMBLE_STRUCTURE = "ThimbleSubstructure";

    [JsonProperty]
    public UIPropertyS<Guid> ID { get; }

    [JsonProperty]
    public UIPropertyC<String> ProductID { get; }

    public Article()
    {
        this.ID = new(new UniqueID(this, nameof(ID)));
        this.ProductID = new(new UniqueID(this, nameof(ProductID)));
    }

    /// <summary>
    /// Delegates to ProductID alone, so the ID is ignored when the host searches.
    /// </summary>
    public bool MatchSearch(ISearchHost host)
    {
        return this.ProductID.MatchSearch(host);
    }
}
