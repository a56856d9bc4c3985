/*
 * Loads an external-program library from XML rooted at ExternalProgramEntry, holding display text
 * plus repeated CAD, CAM and Scanner elements as lists. AddLibraryEntries merges another such
 * library into this one. Each incoming item is stamped with the source library's LibraryFolder
 * before it is appended, so merged entries keep the folder they came from. The constructor creates
 * only CADList, so CAMList and ScannerList can stay null until a merge supplies items.
 */
using Dental.Utils.LibraryReaders.Items;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.LibraryReaders
{
    [XmlRoot("ExternalProgramEntry")]
    public class ExternalApps : Library
    {
        public ExternalApps()
        {
            this.CADList = new List<CAD>();
        }

        [XmlElement("DisplayInformation")]
        public string DisplayInformation { get; set; }

        [XmlElement("CAD")]
        public List<CAD> CADList { get; set; }

        [XmlElement("CAM")]
        public List<CAM> CAMList { get; set; }

        [XmlElement("Scanner")]
        public List<Scanner> ScannerList { get; set; }

        /// <summary>
        /// Arguments that are not ExternalApps are ignored. The incoming items are changed in
        /// place, since LibraryFolder is overwritten, and the same object references are appended
        /// to this instance's lists.
        /// </summary>
        public override void AddLibraryEntries(Library entriesToAdd)
        {
            if (entriesToAdd is ExternalApps)
            {
                var addCADList = (entriesToAdd as ExternalApps).CADList;
                if (addCADList != null)
                {
                    foreach (var item in addCADList)
                    {
                        item.LibraryFolder = entriesToAdd.LibraryFolder;
                    }
                    this.CADList.AddRange(addCADList);
                }

                var addCAMList = (entriesToAdd as ExternalApps).CAMList;
                if (addCAMList != null)
                {
                    foreach (var item in addCAMList)
                    {
                        item.LibraryFolder = entriesToAdd.LibraryFolder;
                    }
                    // Created here if this instance has no CAM list yet, because the constructor only
                    // creates CADList.
                    if (this.CAMList == null) this.CAMList = new List<CAM>();
                    this.CAMList.AddRange(addCAMList);
                }

                var addScannerList = (entriesToAdd as ExternalApps).ScannerList;
                if (addScannerList != null)
                {
                    foreach (var item in addScannerList)
                    {
                        item.LibraryFolder = entriesToAdd.LibraryFolder;
                    }
                    // Same lazy creation as for CAMList.
                    if (this.ScannerList == null) this.ScannerList = new List<Scanner>();
                    this.ScannerList.AddRange(addScannerList);
                }
            }
        }
    }
}
