/*
 * Holds the language list, cached for offline use and keyed by ID, refreshed from the portal's
 * languages endpoint. Each time a snapshot is closed, WithEmpty is rebuilt from that data with
 * Language.Empty placed first, for lists that need a blank choice.
 */
using System.Collections.ObjectModel;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Portal;

namespace Dental.Utils.DataServices;

[Singleton]
public class LanguageDataService : OfflineDataService<Language, Guid>
{
    /// <summary>
    /// Kept in step with the snapshot in Close; its first item is always Language.Empty.
    /// </summary>
    public readonly ObservableCollection<Language> WithEmpty = new ObservableCollection<Language>();

    public LanguageDataService()
        :
        base(l => l.ID.Value, null, "Language")
    {
    }

    #region Overrides

    protected override async Task<IReadOnlyCollection<Language>> OnlineRefreshImplAsync()
    {
        PortalResult<List<Language>> result = await PortalServices.Instance.FastCall<List<Language>>("api/Service/Languages", PortalRequests.Get());
        // Any server result other than Success yields null instead of a list.
        return result.ServerResult == EResult.Success ? result.Data : null;
    }

    protected override void Close(DataSnapshot<Language> original)
    {
        base.Close(original);

        //update the with empty language collection - add an empty language first!
        List<Language> languagesWithEmpty = new List<Language>(original.Data);
        // A copy of the snapshot's data gets the empty entry, so the main list stays without it.
        languagesWithEmpty.Insert(0, Language.Empty);
        // Entries are matched by ID when syncing.
        WithEmpty.SyncCollectionWithData(languagesWithEmpty, c => c.ID.Value);
    }

    #endregion

    #region singleton-pattern

    public static LanguageDataService Instance => Nested.SingletonInstance;

    private class Nested
    {
        internal static readonly LanguageDataService SingletonInstance;

        static Nested()
        {
            SingletonInstance = new LanguageDataService();
        }
    }

    #endregion
}
