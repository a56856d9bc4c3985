/*
 * Provides the singleton list of key library items: only items with a library folder are kept, and
 * for each GlobalID only the one with the highest version.
 */
using System.Linq;
using Dental.CAD.LibraryReaders;
using Dental.Utils.Core;
using Dental.VisLib.Managing;

namespace Dental.CAD.Managing
{
    [Singleton]
    public class BDKeysLPL : BaseItemsLPL<BDKeys, BDKey>
    {
        protected override string GetPackageName() => "Dental.Libraries.Keys";

        protected override string GetLibraryName() => "Keys";

        /// <summary>
        /// A missing version ranks as baseVersion. With versions 1.0, null and 2.5 and a base of
        /// 3.0, the null-version item is kept.
        /// </summary>
        protected override BDKey[] GetItems(BDKeys items, System.Version baseVersion) => items.AllItems.Where(o => o.LibraryFolder != null).GroupBy(o => o.GlobalID).Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();

        public static BDKeysLPL Instance => Nested.SingletonInstance;
        class Nested { internal static readonly BDKeysLPL SingletonInstance = new BDKeysLPL(); }
    }
}
