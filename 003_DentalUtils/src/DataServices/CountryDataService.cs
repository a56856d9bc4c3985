/*
 * Keeps the offline-cached country list, refreshed from the portal's countries endpoint. Each
 * closed snapshot is mirrored into WithEmpty with Country.Empty at the front, for pickers that
 * need a blank choice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.Portal;

namespace Dental.Utils.DataServices;

[Singleton]
public class CountryDataService : OfflineDataService<Country, Guid>
{
    public readonly ObservableCollection<Country> WithEmpty = new();

    public CountryDataService() : base(c => c.ID.Value, null, nameof(Country))
    {
    }

    public static CountryDataService Instance => Nested.SingletonInstance;

    protected override async Task<IReadOnlyCollection<Country>> OnlineRefreshImplAsync()
    {
        var result = await PortalServices.Instance.FastCall<List<Country>>(
            "api/Service/Countries", PortalRequests.Get());
        // A non-success result yields null rather than a partial list.
        return result.ServerResult == EResult.Success ? result.Data : null;
    }

    protected override void Close(DataSnapshot<Country> original)
    {
        base.Close(original);

        // Works on a new list so inserting the empty entry leaves the snapshot's own collection
        // unchanged.
        var list = new List<Country>(original.Data);
        list.Insert(0, Country.Empty);

        Extensions.SyncCollectionWithData(WithEmpty, list, c => c.ID.Value);
    }

    private class Nested
    {
        internal static readonly CountryDataService SingletonInstance = new();

        /// <summary>
        /// The empty static constructor keeps the instance from being created before Instance is
        /// first read.
        /// </summary>
        static Nested()
        {
        }
    }
}
