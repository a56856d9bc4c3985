/*
 * Extends User with sales, pricing and tax settings and with three derived values. IsGroup comes
 * from GroupID; DisplaySortName and FullName then come from IsGroup, Lastname and Firstname, so
 * IsGroup must be built first. The copy constructor transfers an explicit list of fields one by
 * one, while CopyFieldsTo also syncs WorktypeList when the target is a Contact. MatchSearch tests
 * the contact against its names, e-mail and both derived name forms.
 */
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class Contact : User, IDirectSearchable
{
    [JsonIgnore] public readonly UIPropertyC<string>    DisplaySortName;
    [JsonIgnore] public readonly UIPropertyC<string>    FullName;
    /// <summary>
    /// Serialized as a readonly field that starts empty; copying between contacts syncs its items
    /// instead of swapping the list.
    /// </summary>
    [JsonPropertyAttribute]
    public readonly              CompatibleCollection<Worktype> WorktypeList = [];
    public Contact() {
        // A contact is a group when GroupID is neither null nor Guid.Empty; Guid.Empty counts as
        // no group.
        bool ComputeIsGroup(Guid? groupID)
            => groupID != Guid.Empty && groupID is not null;
        // For a person with a first name this gives "Lastname, Firstname", e.g. "Smith, Ann". With
        // a blank first name, or for any group, it is just the last name, which may be null.
        string? ComputeDisplaySortName(bool isGroup, string? lastname, string? firstname) {
            if (!isGroup) {
                if (!string.IsNullOrWhiteSpace(firstname))
                    return $"{lastname}, {firstname}";
                return lastname;
            }
            return lastname;
        }
        // Same cases in reading order: "Ann Smith" for a person with a first name, otherwise the
        // last name alone.
        string? ComputeFullName(bool isGroup, string? lastname, string? firstname) {
            if (!isGroup) {
                if (!string.IsNullOrWhiteSpace(firstname))
                    return $"{firstname} {lastname}";
                return lastname;
            }
            return lastname;
        }
        Pricelist         = new UIPropertyC<string>(UID(nameof(Pricelist)));
        PricelistID       = new UIPropertyN<Guid>(UID(nameof(PricelistID)));
        ErpID             = new UIPropertyC<string>(UID(nameof(ErpID)));
        SalesChannel      = new UIPropertyC<SalesChannel>(UID(nameof(SalesChannel)));
        SalesChannelCustomerNumber = new UIPropertyC<string>(UID(nameof(SalesChannelCustomerNumber)));
        IsInternalContact = new UIPropertyS<bool>(UID(nameof(IsInternalContact)));
        IncludeTax        = new UIPropertyS<bool>(UID(nameof(IncludeTax)), new UIPropertyCA<bool>(defaultValue: false));
        OrderingWithoutPrices = new UIPropertyS<bool>(UID(nameof(OrderingWithoutPrices)));
        // IsGroup is created before the two name properties because both take it as an input.
        IsGroup           = new UIPropertyS<bool>(UID(nameof(IsGroup)), UIAutoCompute.Get<bool, Guid?>(GroupID, ComputeIsGroup));
        DisplaySortName   = new UIPropertyC<string>(UID(nameof(DisplaySortName)), UIAutoCompute.Get<string, bool, string, string>(IsGroup, Lastname, Firstname, ComputeDisplaySortName));
        FullName          = new UIPropertyC<string>(UID(nameof(FullName)), UIAutoCompute.Get<string, bool, string, string>(IsGroup, Lastname, Firstname, ComputeFullName));
    }
    /// <summary>
    /// Fields are set one by one after the default constructor has built every property.
    /// WorktypeList is not copied here, and the derived properties are left to their compute
    /// functions.
    /// </summary>
    public Contact(Contact src) : this(){
        ID.Set(src.ID.Value);
        Deleted.Set(src.Deleted.Value);
        IsInternalContact.Set(src.IsInternalContact.Value);
        ProfileID.Set(src.ProfileID.Value);
        EMail.Set(src.EMail.Value);
        Title.Set(src.Title.Value);
        Firstname.Set(src.Firstname.Value);
        Lastname.Set(src.Lastname.Value);
        PictureID.Set(src.PictureID.Value);
        Info.Set(src.Info.Value);
        Comment.Set(src.Comment.Value);
        HomePage.Set(src.HomePage.Value);
        CountryID.Set(src.CountryID.Value);
        LanguageID.Set(src.LanguageID.Value);
        AcceptData.Set(src.AcceptData.Value);
        PricelistID.Set(src.PricelistID.Value);
        Pricelist.Set(src.Pricelist.Value);
        ErpID.Set(src.ErpID.Value);
        SalesChannel.Set(src.SalesChannel.Value);
        SalesChannelCustomerNumber.Set(src.SalesChannelCustomerNumber.Value);
        Role.Set(src.Role.Value);
        Requested.Set(src.Requested.Value);
        Language.Set(src.Language.Value);
        Country.Set(src.Country.Value);
        OrgID.Set(src.OrgID.Value);
        OrgName.Set(src.OrgName.Value);
        OrgDisplayName.Set(src.OrgDisplayName.Value);
        IncludeTax.Set(src.IncludeTax.Value);
        OrderingWithoutPrices.Set(src.OrderingWithoutPrices.Value);
    }

    [JsonProperty]
    public UIPropertyC<SalesChannel> SalesChannel { get; }
    [JsonProperty]
    public UIPropertyC<string>  ErpID { get; }
    [JsonProperty]
    public UIPropertyC<string>  SalesChannelCustomerNumber { get; }
    [JsonProperty]
    public UIPropertyN<Guid>    PricelistID { get; }
    [JsonProperty]
    public UIPropertyC<string>  Pricelist { get; }
    [JsonProperty]
    public UIPropertyS<bool>    IsInternalContact { get; }
    [JsonProperty]
    public UIPropertyS<bool>    IncludeTax { get; }
    [JsonProperty]
    public UIPropertyS<bool>    OrderingWithoutPrices { get; }
    [JsonIgnore]
    public UIPropertyS<bool>    IsGroup { get; }

    /// <summary>
    /// Runs the base copy first. For a Contact target it then syncs the target's WorktypeList to
    /// this one and reports true, even if the base copy reported false.
    /// </summary>
    protected override bool CopyFieldsTo(IPropertyChanged dst) {
        var res = base.CopyFieldsTo(dst);

        if (dst is Contact oCon){
            oCon.WorktypeList.SyncCollection(WorktypeList);
            res = true;
        }

        return res;
    }

    /// <summary>
    /// The checks short-circuit, so the first matching property ends the test; the order affects
    /// only cost, not the result.
    /// </summary>
    public bool MatchSearch(ISearchHost host) {
        return Lastname   .MatchSearch(host) ||
               Firstname  .MatchSearch(host) ||
               EMail      .MatchSearch(host) ||
               FullName   .MatchSearch(host) ||
               DisplaySortName.MatchSearch(host);
    }
}
