using System.Linq;
using System.Xml.Serialization;
using Dental.Utils.XMLUtils;

namespace Dental.Utils.Library.ExternalApps
{
    /// <summary>
    /// Represents the structure for the CADLibrary.xml.
    /// </summary>
    public class CAD : ExternalAppBase
    {
        /// <summary>
        /// The worktypes which require interaction with the CAD software if scans were imported.
        /// </summary>
        [XmlElement("Worktypes")]
        public Worktypes? Worktypes { get; set; }

        /// <summary>
        /// Checks whether the CAD application supports the given worktype by running the work type over the worktype entries of the CAD.
        /// </summary>
        /// <param name="workTypeShortName"></param>
        /// <returns></returns>
        public bool SupportsWorkType(string? workTypeShortName)
        {
            // Without a Worktypes element no worktype counts as supported, whatever short name is
            // asked for.
            if (Worktypes is null)
            {
                return false;
            }

            // Items is null when the element has no Worktype children; the count is then null, and
            // null > 0 is false, so the result is false. A null short name only matches entries
            // whose shortname attribute is absent.
            int? count = Worktypes.Items?.Where(x => x.ShortName == workTypeShortName).Count();
            return count > 0;
        }

        /// <summary>
        /// Checks whether the given worktype is both supported and marked as triggering the CAD application.
        /// </summary>
        /// <param name="workTypeShortName"></param>
        /// <returns></returns>
        public bool TriggeredByWorkType(string? workTypeShortName)
        {
            // Without a Worktypes element the CAD is never triggered.
            if (Worktypes is null)
            {
                return false;
            }

            // Only entries that match the short name and have relevantForCADStart true count. The
            // attribute defaults to true, so an entry that omits it triggers the CAD.
            int? count = Worktypes.Items?.Where(x => x.ShortName == workTypeShortName && x.IsRelevantForCADStart).Count();
            return count > 0;
        }
    }

    /// <summary>
    /// Represents the Worktypes tag which contains a list of Worktype tags.
    /// </summary>
    [XmlRoot("Worktypes")]
    public class Worktypes
    {
        /// <summary>
        /// The actual list items.
        /// </summary>
        [XmlElement("Worktype")]
        public List<Worktype>? Items { get; set; }
    }

    /// <summary>
    /// Represents the Worktype tag.
    /// </summary>
    [XmlRoot("Worktype")]
    public class Worktype
    {
        /// <summary>
        /// Starts true so that a Worktype without the relevantForCADStart attribute counts as
        /// triggering.
        /// </summary>
        private bool _isRelevantForCADStart = true;
        private string? _shortName;

        /// <summary>
        /// Gets or sets a value indicating whether the CAD application should open/react on this worktype.
        /// The function just exists for a minimum of backwards compatibility.
        /// It often looked like "BridgeWorkType", and it was never used in code, so this function is implicitly true.
        /// </summary>
        [XmlAttribute("relevantForCADStart")]
        public bool IsRelevantForCADStart 
        { 
            get => _isRelevantForCADStart; 
            set => _isRelevantForCADStart = value;
        }

        /// <summary>
        /// Gets or sets the short name of the worktype, e.g. "AF" for abutment fabrication.
        /// </summary>
        [XmlAttribute("shortname")]
        public string? ShortName { get => _shortName; set => _shortName = value;  }
    }
}
