/*
 * CAD application config with an optional Worktypes list and a check for supported work type short
 * names.
 */
using System.Xml.Serialization;


namespace Dental.Utils.LibraryReaders.Items
{
    public class CAD : Appconfig
    {
        [XmlElement("Worktypes")]
        public Worktypes? Worktypes { get; set; }

        public override void AddLibraryEntries(Library entriesToAdd)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality. Returns false when Worktypes or Items is
        /// null, because the lifted comparison null &gt; 0 is false.
        /// </summary>
        public bool SupportsWorkType(string workTypeShortName)
        {
            return this.Worktypes?.Items?.Where(x => x == workTypeShortName).Count() > 0;
        }
    }
}
