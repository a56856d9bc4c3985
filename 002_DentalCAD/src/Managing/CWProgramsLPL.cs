/*
 * Provides the singleton list of curing and washing programs. It keeps only items that have a
 * library folder, and for each GlobalID only the newest version. The single instance comes from a
 * static field initializer in the nested class, which the runtime runs once.
 */
using System.Linq;
using Dental.CAD.LibraryReaders;
using Dental.CAD.LibraryReaders.Items;
using Dental.Utils.Core;
using Dental.VisLib.Managing;

namespace Dental.CAD.Managing
{
    [Singleton]
    public class CWProgramsLPL : BaseItemsLPL<CWPrograms, CWProgram>
    {
        protected override string GetPackageName() => "Dental.Libraries.CuringWashing";

        protected override string GetLibraryName() => "CuringWashing";

        /// <summary>
        /// Missing versions rank as baseVersion, and among equal ranks the later item in input
        /// order wins, because OrderBy is stable and LastOrDefault takes the last.
        /// </summary>
        protected override CWProgram[] GetItems(CWPrograms items, System.Version baseVersion) => items.AllItems.Where(o => o.LibraryFolder != null).GroupBy(o => o.GlobalID).Select(gr => gr.OrderBy(g => g.Version ?? baseVersion).LastOrDefault()).ToArray();

        public static CWProgramsLPL Instance => Nested.SingletonInstance;
        class Nested { internal static readonly CWProgramsLPL SingletonInstance = new CWProgramsLPL(); }
    }
}
