/*
 * Teethmaster library that holds single teethmasters in AllItems and named upper/lower pairings in
 * TeethmasterCombinations. Merging copies folder, version and licensed module name from the
 * incoming library onto its entries before appending them. Match first tries to resolve a key to a
 * single teethmaster used for both jaws. Failing that, it looks for a combination whose two jaw
 * names both resolve. Enumerate yields only combinations whose two jaws both resolve. The static
 * lookup goes through the shared SolbenorLPL instance and awaits its loading before matching.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Dental.Utils.LibraryReaders;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Managing;

namespace Dental.VisLib.LibraryReaders
{
    /// <summary>
    ///   <para>
    ///     List of teethmaster entries and their upper and lower jaw combinations read from the library.
    ///   </para>
    /// </summary>
    [XmlRoot("TeethmasterLibraryEntry")]
    public class Solbenor : BaseItems<Teethmaster>
    {
        #region Methods: Static

        /// <summary>
        /// Get teethmaster with given teethmaster code in the library.
        /// </summary>
        /// <param name="key">The key of the teethmaster.</param>
        /// <returns>The teethmaster with given key.</returns>
        public static async Task<(Teethmaster U, Teethmaster L)> GetTeethmasterAsync(string key)
        {
            // A null or empty key returns two nulls without touching or loading the library.
            if (string.IsNullOrEmpty(key))
                return (null, null);

            var lib = SolbenorLPL.Instance;
            // Awaited before Config is read, so matching runs against loaded entries.
            await lib.LoadOnceAsync();

            return lib.Config.Match(key);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override void AddLibraryEntries(Library entriesToAdd)
        {
            // Only a Solbenor library can be merged here; any other Library type throws.
            if (entriesToAdd is Solbenor libraryToAdd)
            {
                foreach (Teethmaster teethmaster in libraryToAdd.AllItems)
                {
                    // An entry keeps its own folder if it has one and inherits the incoming
                    // library's folder only otherwise. Version and module name are overwritten
                    // unconditionally.
                    teethmaster.LibraryFolder = teethmaster.LibraryFolder ?? entriesToAdd.LibraryFolder;
                    teethmaster.Version = libraryToAdd.Version;
                    teethmaster.LicensedModuleName = libraryToAdd.LicensedModuleName;
                }

                foreach (TeethmasterCombination teethmaster in libraryToAdd.TeethmasterCombinations)
                {
                    teethmaster.LibraryFolder = teethmaster.LibraryFolder ?? entriesToAdd.LibraryFolder;
                    teethmaster.Version = libraryToAdd.Version;
                    teethmaster.LicensedModuleName = libraryToAdd.LicensedModuleName;
                }

                // Entries are appended without any duplicate check.
                this.AllItems.AddRange(libraryToAdd.AllItems);
                this.TeethmasterCombinations.AddRange(libraryToAdd.TeethmasterCombinations);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <inheritdoc />
        public override (Teethmaster, Teethmaster) Match(string key)
        {
            Teethmaster u = null;
            Teethmaster l = null;

            // we know it is not a combination
            if (Get(key, out var single))
            {
                // A direct hit serves both jaws, so a key found as a single item gives (item,
                // item). Combinations are then not searched, even one with the same display name.
                u = l = single;
            }

            else
            {
                foreach (TeethmasterCombination combination in TeethmasterCombinations)
                {
                    // Short-circuiting means the jaw lookups run only for a name-matching
                    // combination. The out parameters are written on each attempt, so if no
                    // combination fully matches, u and l hold whatever the last Get calls
                    // assigned.
                    if (string.Equals(key, combination.DisplayInformation, System.StringComparison.OrdinalIgnoreCase) &&
                        Get(combination.UpperJawDisplayInformation, out u) &&
                        Get(combination.LowerJawDisplayInformation, out l))
                    {
                        break;
                    }
                }
            }

            return (u, l);
        }

        /// <inheritdoc />
        public override IEnumerable<(string Memory, string Name, string PlainText, Teethmaster Item, Teethmaster ConcreteItem)> Enumerate()
        {
            foreach (var combination in TeethmasterCombinations)
            {
                // Combinations whose upper or lower name doesn't resolve are skipped without
                // notice. The tuple carries DisplayInformation as Memory, FamilyName as Name,
                // TeethShape as PlainText, the upper jaw as Item and the lower jaw as
                // ConcreteItem.
                if (Get(combination.UpperJawDisplayInformation, out var u) && Get(combination.LowerJawDisplayInformation, out var l))
                {
                    yield return (combination.DisplayInformation, combination.FamilyName, combination.TeethShape, u, l);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each Combination element becomes one entry. The list starts empty, so merging, matching
        /// and enumeration work even when the XML has no combinations.
        /// </summary>
        [XmlElement("Combination")]
        public List<TeethmasterCombination> TeethmasterCombinations { get; set; } = new();

        #endregion
    }
}
