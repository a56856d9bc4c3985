/*
 * Keeps a sorted, optionally truncated copy of a source collection in Result.UI. The lazy event
 * bound to the source reruns ProcessItemsCore, which sorts by a comma-separated list of
 * "Property:A" or "Property:D" keys, user sorting first and forced sorting after, then applies the
 * limit and syncs the result. GetState and SetState read and write the sorting. SetState also
 * saves it under the settings tag, so CtorArgs restores it on the next construction.
 */
#pragma warning disable 1591
#pragma warning disable 1573

using System.Collections.ObjectModel;
using Dental.Utils.Core;
using Dental.Utils.Core.DataServices;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM.ManagedCollections
{
    [ExtendedBindings]
    public partial class SortedObservableCollection<T>
        : ObservableCollectionBase<T, T, IProperty>
        , ISortedObservableCollection
        where T : class
    {
        /// <summary>
        /// Construction options; Sorting is always a new property here, seeded from stored settings
        /// when the tag has a saved value.
        /// </summary>
        public class CtorArgs : BasicCtorArgs
        {
            /// <summary>
            /// Accessors from an item to one of its properties; each property's name becomes a sort
            /// key, so only these properties can be sorted on.
            /// </summary>
            public readonly Func<T, IUIProperty>[] SortableProperties;
            public readonly ISyncPropertyByType<string> Sorting;
            public readonly ISyncPropertyByType<bool> InFiltering;
            /// <summary>
            /// Joined after the user sorting, so it breaks ties, or becomes the primary key when
            /// the user sorting is empty.
            /// </summary>
            public readonly string ForcedSorting;
            /// <summary>
            /// Copies the sorted list into the result collection; when none is given, it defaults
            /// to SyncCollection.
            /// </summary>
            public readonly Action<List<T>, ObservableCollection<T>> Sync;
            public readonly string SettingsTag;

            public CtorArgs(
                Func<T, IUIProperty>[] sortableProperties,
                string settingsTag,
                string forcedSorting = null,
                ISyncPropertyByType<bool> inFiltering = null,
                Action<List<T>, ObservableCollection<T>> sync = null,
                int? limit = null,
                ISyncPropertyByType<bool> limited = null,
                bool disablePropertyWatching = false)
                : base(disablePropertyWatching, limited, limit)
            {
                SortableProperties = sortableProperties;
                Sorting = new Property<string>();
                SettingsTag = settingsTag;
                Sync = sync ?? ((src, dst) => dst.SyncCollection(src));
                ForcedSorting = forcedSorting;
                InFiltering = inFiltering;

                if (!string.IsNullOrEmpty(SettingsTag)
                    && SettingsStoreBase.SortableDataGridConfiguration.TryGetValue(SettingsTag, out var stored))
                {
                    // A stored value is expected as "Name:A" or "Name:D"; anything without exactly
                    // two parts leaves the sorting empty.
                    var parts = stored.Split(':', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2)
                        return;
                    // Any direction other than "A" counts as descending, so "Date:x" is restored
                    // as "Date:D".
                    var asc = parts[1] == "A";
                    var value = $"{parts[0]}:{(asc ? 'A' : 'D')}";
                    Sorting.Set(value, enforce: false, true, true);
                }
            }
        }

        public readonly CtorArgs Args;

        private readonly ObservableCollection<T> _source;
        /// <summary>
        /// Maps a property name to its accessor; filled once, from the first source item.
        /// </summary>
        private readonly Dictionary<string, Func<T, IProperty>> _lookup;

        #region Constructor

        /// <summary>
        /// The sorting is an owner property, so a new sorting re-runs the sort; item properties
        /// are watched unless the arguments turn that off.
        /// </summary>
        public SortedObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollection<T> source,
            IDataServiceType<T> dataService = null)
            : base(dataService, null, [args.Sorting], args.DisablePropertyWatching ? null : args.SortableProperties, vm)
        {
            Args = args;
            _source = source;
            _lookup = new Dictionary<string, Func<T, IProperty>>();
            (vm as ViewModels.AsyncInitViewModel)?.DependenciesDD.Add(this);

            // Bind first, then run once at once, so the result fills without waiting for a change.
            Event.BindToObservableCollection(_source);
            Event.DirectExecuteNoWait();
        }

        public SortedObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            ObservableCollectionSafe<T> source,
            IDataServiceType<T> dataService = null)
            : this(args, vm, source.UI, dataService)
        {
        }

        public SortedObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IDataServiceType<T> dataService)
            : this(args, vm, dataService.DataHook, dataService)
        {
        }

        public SortedObservableCollection(
            CtorArgs args,
            IPropertyChanged vm,
            IObservableDataCollection<T> source,
            IDataServiceType<T> dataService = null)
            : this(args, vm, source.Result.UI, dataService)
        {
            // Registered so WaitOperationsCompletionAsync waits for the upstream collection before
            // running this one.
            AddDataSource(source);
        }

        #endregion

        #region Overrides

        protected override void ProcessItemsCore(CancellationToken ct)
        {
            // InFiltering is true while processing and reset after the sync.
            Args.InFiltering?.Set(true, enforce: false, true, true);

            // Snapshot of the source so sorting does not enumerate the live collection.
            IEnumerable<T> input = _source.ToList();
            IOrderedEnumerable<T> output = null;

            // Built only once; with an empty source it is tried again on a later run. Accessors
            // that return null for the first item are left out.
            if (_source.Any() && !_lookup.Any())
            {
                var mostProperties = _source.First();
                foreach (var property in Args.SortableProperties)
                {
                    var p = property?.Invoke(mostProperties);
                    if (p != null)
                        _lookup.TryAdd(p.PropertyName, property);
                }
            }

            ct.ThrowIfCancellationRequested();
            var first = true;
            // Example: Sorting "Name:A" and ForcedSorting "Id:D" give "Name:A,Id:D"; a null part
            // leaves an empty entry that the split removes.
            var sortParams = string.Join(',', Args.Sorting.ReadonlyValue, Args.ForcedSorting);
            if (_lookup.Any())
            {
                foreach (var parameters in sortParams.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Entries without a colon, with unknown names, or with letters other than a,
                    // A, d or D are skipped and do not join the chain.
                    var colon = parameters.IndexOf(':');
                    if (colon == -1)
                        continue;

                    var propName = parameters.Substring(0, colon);
                    var propAccessor = _lookup.GetValueOrDefault(propName);
                    if (propAccessor == null)
                        continue;

                    switch (parameters[colon + 1])
                    {
                        case 'a':
                        case 'A':
                            // The first valid key uses OrderBy and later ones ThenBy, so keys
                            // earlier in the string take priority.
                            output = first
                                ? input.OrderBy(x => propAccessor(x).Universal)
                                : output.ThenBy(x => propAccessor(x).Universal);
                            first = false;
                            break;

                        case 'd':
                        case 'D':
                            output = first
                                ? input.OrderByDescending(x => propAccessor(x).Universal)
                                : output.ThenByDescending(x => propAccessor(x).Universal);
                            first = false;
                            break;
                    }

                }
            }

            // If first is still true, no key was valid and the source order is kept.
            var ssource = first ? input.ToList() : output.ToList();
            // Example: limit 50 with 80 items keeps the first 50 in sorted order and sets Limited
            // to true; 50 items or fewer set it to false.
            if (Args.Limit is { } limit && ssource.Count > limit)
            {
                ssource = ssource.Take(limit).ToList();
                Args.Limited?.Set(true, enforce: false, true, true);
            }
            else
                Args.Limited?.Set(false, enforce: false, true, true);

            // Only the items that survive truncation are passed for binding.
            SetupItemBindings(ssource);

            ct.ThrowIfCancellationRequested();
            // The result collection changes only after the last cancellation check before the
            // sync.
            Args.Sync(ssource, Result.UI);
            Args.InFiltering?.Set(false, enforce: false, true, true);

            ct.ThrowIfCancellationRequested();
        }

        public string GetState()
        {
            // Returns the raw sorting string, such as "Name:A".
            return Args.Sorting.ReadonlyValue;
        }

        public void SetState(string value)
        {
            Args.Sorting.Set(
                value,
                enforce: false,
                true, true);

            var tag = Args.SettingsTag;
            if (string.IsNullOrEmpty(tag))
                return;

            // An empty value removes the saved entry, so the next construction starts with no
            // sorting.
            var settings = SettingsStoreBase.SortableDataGridConfiguration;
            if (string.IsNullOrEmpty(value))
                settings.Remove(tag);
            else
                settings[tag] = value;

            SettingsStoreBase.SortableDataGridConfiguration = settings;
        }

        #endregion

        protected override void DisposeManaged()
        {
            // Emptied so a disposed instance keeps no accessors.
            _lookup.Clear();
            base.DisposeManaged();
        }
    }
}
