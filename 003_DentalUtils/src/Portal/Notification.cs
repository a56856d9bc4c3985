/*
 * Groups portal data into five observable collections and one Organization property. The
 * collections are readonly fields created inline, so each instance lasts for the object's
 * lifetime, and only Organization needs setup in the constructor.
 */
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal;

public class Notification : MVVM.PropertyChangedBase
{
    [JsonProperty]
    public readonly CompatibleObservableCollection<Contact> Contacts = new();

    [JsonProperty]
    public readonly CompatibleObservableCollection<Group> Groups = new();

    [JsonProperty]
    public readonly CompatibleObservableCollection<Order> Orders = new();

    [JsonProperty]
    public readonly CompatibleObservableCollection<Transaction> Transactions = new();

    [JsonProperty]
    public readonly CompatibleObservableCollection<Worktype> Worktypes = new();

    [JsonProperty]
    public UIPropertyC<Organization> Organization { get; }

    public Notification()
    {
        Organization = new UIPropertyC<Organization>(UID(nameof(Organization)));
    }
}
