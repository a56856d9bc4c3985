/*
 * Looks up a material by name in the item the base class exposes as Item, and returns it together
 * with its assigned properties and the numeric fields of the first work type associated with it.
 * Each answer is cached under the lowercased name. The single instance is created by the nested
 * class's static constructor. Traverse fills the cache under a reader-writer lock, and
 * GetMaxWaxWeight4Material reads one numeric field from its result. CleanUpAsync empties the cache
 * before the base cleanup runs, so later lookups are rebuilt from the item present at that time.
 */
using Dental.Utils.Core;
using Dental.Utils.Managing;
using Dental.Utils.WorkTypes.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt
{
    [Singleton]
    public class MoldingWTDLPL : BaseWTDLPL
    {
        /// <summary>
        /// The first read of Instance runs Nested's static constructor, which creates the one
        /// object; every later read returns that same object.
        /// </summary>
        public static MoldingWTDLPL Instance { get => Nested.SingletonInstance; }

        protected override Utils.Library.WorkTypes.WorkTypeLibrary GetLibrary() => Utils.Library.LibraryLoader.Current.PrinterWorktypeLibrary;

        protected override string GetShortNameFilter() => "Molding";
        protected override bool MergeItems() => true;
        protected override string GetPackageName() => "RALTAREN.Libraries.Platforms";
        protected override string GetLibraryName() => "Platforms";
        protected override string GetSubTypeName() => "Molding";


        /// <summary>
        /// Maps a lowercased material name to its lookup result. Misses are stored as well, as a
        /// null material with empty arrays, so a name that was not found is not searched again
        /// until CleanUpAsync.
        /// </summary>
        private readonly Dictionary<string, Tuple<Material, MaterialProperty[], NumericField[]>> _cache = [];
        private readonly System.Threading.ReaderWriterLockSlim _lock = new();

        /// <summary>
        /// A null Item or an empty name returns an empty result that is not cached. Because the
        /// cache key is lowercased, "Wax" and then "WAX" both use the key "wax", and the second
        /// call returns the tuple built for the first.
        /// </summary>
        public Tuple<Material, MaterialProperty[], NumericField[]> Traverse(string s)
        {
            var i = Item;
            if (i is null || string.IsNullOrEmpty(s)) return new(null, [], []);

            // Only one thread can hold the upgradeable lock at a time, so two concurrent misses on
            // the same name cannot both reach _cache.Add, which would throw on a duplicate key.
            // The write lock is taken only on a miss.
            _lock.EnterUpgradeableReadLock();
            try
            {
                var lowerCaseS = s.ToLowerInvariant();
                if (_cache.ContainsKey(lowerCaseS))
                {
                    return _cache[lowerCaseS];
                }

                _lock.EnterWriteLock();
                try
                {
                    var wts = i.GetWorkTypes();
                    if (wts is null)
                    {
                        var nada = new Tuple<Material, MaterialProperty[], NumericField[]>(null, [], []);
                        _cache.Add(lowerCaseS, nada);
                        return nada;
                    }
                    // The material is resolved from the name as given, not the lowercased key. Its
                    // properties come from the item, while its numeric fields come from the first
                    // work type that lists the material, with the Hidden filter applied.
                    var material = i.GetMaterial(s);
                    if (material is not null)
                    {
                        foreach (var wt in wts)
                        {
                            var otherM = wt.GetMaterialsAssociated();
                            //not found in associated material
                            if (!otherM.Contains(material)) continue;

                            var mprops = i.GetAssignedPropertiesForMaterial(material).ToArray();
                            var nfields = wt.GetNumericFieldsAssociated(EOverrideFilter.Hidden, material).ToArray();

                            var whole = new Tuple<Material, MaterialProperty[], NumericField[]>(material, mprops, nfields);
                            _cache.Add(lowerCaseS, whole);
                            return whole;
                        }
                    }

                    // Reached when no material matches the name, or when no work type lists it.
                    var nichts = new Tuple<Material, MaterialProperty[], NumericField[]>(null, [], []);
                    _cache.Add(lowerCaseS, nichts);

                    return nichts;
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }


        /// <summary>
        /// Returns the ApplicationValue of the numeric field "MaxWaxWeightPerPellet" (its name is
        /// matched ignoring case) as a float. The result is null when the material is unknown or
        /// the field is absent.
        /// </summary>
        public float? GetMaxWaxWeight4Material(string s)
        {
            var res = Traverse(s);
            if (res.Item1 is null) return null;

            var nf = res.Item3.FirstOrDefault(static p => string.Equals(p.ShortName, "MaxWaxWeightPerPellet", StringComparison.OrdinalIgnoreCase));
            float? wax = (float?)nf?.ApplicationValue;
            return wax;
        }

        protected override Task CleanUpAsync()
        {
            // The write lock waits for any Traverse call in progress, so the cache is not cleared
            // in the middle of an insert.
            _lock.EnterWriteLock();
            try
            {
                _cache.Clear();

            }
            finally
            {
                _lock.ExitWriteLock();
            }
            return base.CleanUpAsync();
        }

        private class Nested
        {
            internal static readonly MoldingWTDLPL SingletonInstance;

            static Nested() => SingletonInstance = new MoldingWTDLPL();
        }
    }
}
