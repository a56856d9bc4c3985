/*
 * Describes one portal member: its ID, user, comments, group ID and name, role and price schema.
 * Each is a managed property whose identifier comes from UID with the property's own name, and
 * JsonProperty makes each one serialized.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;
namespace Dental.Utils.Portal;

public class Member : MVVM.PropertyChangedBase
{
    [JsonProperty]
    public UIPropertyN<Guid> ID { get; }

    [JsonProperty]
    public UIPropertyC<string> User { get; }

    [JsonProperty]
    public UIPropertyC<string> Comments { get; }

    /// <summary>
    /// GroupID and Group are set independently, and nothing in this class keeps them in agreement.
    /// </summary>
    [JsonProperty]
    public UIPropertyN<Guid> GroupID { get; }

    [JsonProperty]
    public UIPropertyC<string> Group { get; }

    [JsonProperty]
    public UIPropertyN<EUserRole> Role { get; }

    [JsonProperty]
    public UIPropertyC<string> PriceSchema { get; }

    public Member()
    {
        ID = new UIPropertyN<Guid>(UID(nameof(ID)));
        User = new UIPropertyC<string>(UID(nameof(User)));
        Comments = new UIPropertyC<string>(UID(nameof(Comments)));
        GroupID = new UIPropertyN<Guid>(UID(nameof(GroupID)));
        Group = new UIPropertyC<string>(UID(nameof(Group)));
        Role = new UIPropertyN<EUserRole>(UID(nameof(Role)));
        PriceSchema = new UIPropertyC<string>(UID(nameof(PriceSchema)));
    }
}
