/*
 * Reads and rewrites implant position files, which are XML documents with an ImplantPosition
 * element, and matches them to a project's implant-based treatments.
 * CollectImplantPositionInformation lists the position files in the project folder and parses each
 * with ExtractImplantPositionInfo. It keeps a file only if its tooth number matches a key from
 * TeethWithImpantBasedTreatments. UpdateImplantPositionInfo writes a chosen library, type and
 * subtype back through AddOrUpdateElement. ExtractMaterialInformation derives a material name from
 * the selected library string. In the extract and update methods, read and parse failures are
 * logged rather than thrown.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Library.ColorScheme;
using Dental.Utils.WorkTypes.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Storage.Streams;
using Windows.UI.ApplicationSettings;

namespace Dental.Utils.LibraryReaders
{
    /// <summary>
    /// Parsed result of one position file; ToothNumber is 0 when unknown, and the strings default
    /// to empty and are never set to null by ExtractImplantPositionInfo.
    /// </summary>
    public class ImplantPositionInfo
    {
        public int ToothNumber;
        public string LibraryFilter = "";
        public string TypeFilter = "";
        public string SelectedLibrary = "";
        public string SelectedType = "";
        public string SelectedSubType = "";
    }

    public class ImplantPositionUtils
    {
        /// <summary>
        /// With toothNumber 0 the number comes from the file name, taken from the text between the
        /// last '-' and the last '.'; e.g. "pos-36.ext" gives 36. If that text does not parse,
        /// ToothNumber stays 0.
        /// </summary>
        public static async Task<ImplantPositionInfo> ExtractImplantPositionInfo(LTSFile implantPositionFile, int toothNumber = 0)
        {
            ImplantPositionInfo ret = new ImplantPositionInfo();

            if (implantPositionFile == null)
                return ret;

            if (toothNumber == 0)
            {
                // Index just after the last hyphen; with no hyphen LastIndexOf gives -1, so this
                // is 0 and the whole stem before the dot is tried.
                int lastIndexOfUnderscore = implantPositionFile.Name.LastIndexOf("-") + 1;
                int lastIndexOfDot = implantPositionFile.Name.LastIndexOf(".");
                // Skips names with no dot, a dot before the hyphen, or nothing between them, which
                // would give a zero or negative length.
                if (lastIndexOfDot > lastIndexOfUnderscore)
                {
                    var toothNumberOfPositionFile = Conversions.AsInt(implantPositionFile.Name.Substring(lastIndexOfUnderscore, lastIndexOfDot - lastIndexOfUnderscore));
                    if (toothNumberOfPositionFile != null)
                    {
                        ret.ToothNumber = (int)toothNumberOfPositionFile;
                    }
                }
            }
            else
            {
                ret.ToothNumber = toothNumber;
            }

            try
            {
                // Read the file and parse the contents.
                string fileContent = await DataStorage.ReadTextFileAsync(implantPositionFile, true, false, UnicodeEncoding.Utf8);
                // If the tag is absent, IndexOf gives -1 and Remove throws; the catch logs it and
                // the string fields keep their empty defaults.
                fileContent = fileContent.Remove(0, fileContent.IndexOf("<ImplantPosition"));       // to remove non UTF-8 contents at the beginning
                var xmlContentImplantPosition = XDocument.Parse(fileContent).Descendants("ImplantPosition");
                if (xmlContentImplantPosition != null)
                {
                    // First() throws when no ImplantPosition element exists, which is handled by
                    // the catch. A missing child element casts to null and becomes an empty
                    // string.
                    ret.LibraryFilter = (string)xmlContentImplantPosition.First().Element("ZalnotorLibrary") ?? string.Empty;
                    ret.TypeFilter = (string)xmlContentImplantPosition.First().Element("ZalnotorType") ?? string.Empty;
                    ret.SelectedLibrary = (string)xmlContentImplantPosition.First().Element("Library") ?? string.Empty;
                    ret.SelectedType = (string)xmlContentImplantPosition.First().Element("Type") ?? string.Empty;
                    ret.SelectedSubType = (string)xmlContentImplantPosition.First().Element("Subtype") ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex, "ExtractImplantPositionInfo failed to load v parse the implantposition file");
            }

            return ret;
        }

        /// <summary>
        /// Keeps one child in step with a value: a null or empty value removes every direct child
        /// of that name, otherwise the existing element's text is replaced or a new element is
        /// appended at the end.
        /// </summary>
        private static void AddOrUpdateElement(XElement entry, string nodeName, string nodeValue)
        {
            if (string.IsNullOrEmpty(nodeValue))
            {   // In Cerec there is no explizit subtype value. -> to remove whn not present
                entry.Elements(nodeName).Remove();
                return;
            }
            if (entry.Descendants(nodeName).Count() > 0)
            {
                entry.Element(nodeName).Value = nodeValue;
            }
            else
            {
                entry.Add(new XElement(nodeName, nodeValue));
            }
        }

        /// <summary>
        /// Returns true only after the changed document has been written; any read, parse or write
        /// failure is logged and gives false.
        /// </summary>
        public static async Task<bool> UpdateImplantPositionInfo(LTSFile implantPositionFile, string selectedLibrary, string selectedType, string selectedSubType)
        {
            try
            {
                // Read the file and parse the contents.
                string fileContent = await DataStorage.ReadTextFileAsync(implantPositionFile, true, false, UnicodeEncoding.Utf8);
                // Leading non-XML bytes before the first tag are dropped before parsing.
                int xmlStart = fileContent.IndexOf('<');
                // An xmlStart of 0 or -1 leaves the text as read; in the -1 case the parse then
                // fails and the method returns false.
                if (xmlStart > 0)
                    fileContent = fileContent.Remove(0, xmlStart);
                var xmDoc = XDocument.Parse(fileContent);
                var xmlContentImplantPosition = xmDoc.Descendants("ImplantPosition");
                if (xmlContentImplantPosition == null)
                    return false;

                // Throws when the document has no ImplantPosition element, and the catch turns
                // that into a false result.
                var xmlImplantPosition = xmlContentImplantPosition.First();

                // New elements are appended at the end, so this call order fixes their order:
                // Library, Type, then Subtype.
                AddOrUpdateElement(xmlImplantPosition, "Library", selectedLibrary);
                AddOrUpdateElement(xmlImplantPosition, "Type", selectedType);
                AddOrUpdateElement(xmlImplantPosition, "Subtype", selectedSubType);

                await DataStorage.WriteFileAsync(implantPositionFile, xmDoc.ToString(), UnicodeEncoding.Utf8);
            }
            catch (Exception ex)
            {
                RunningLog.Instance.LogException(ex, "UpdateImplantPositionInfo failed to load v parse v write the implantposition file");

                return false;
            }
            return true;
        }

        /// <summary>
        /// Tooth numbers are compared with the keys from TeethWithImpantBasedTreatments, so in
        /// multi-die projects a file name must carry the +100 offset to match. A file whose name
        /// yields no number has tooth 0.
        /// </summary>
        public static async Task<List<Tuple<LTSFile, ImplantPositionInfo>>> CollectImplantPositionInformation(ProjectFile projectFile, Configuration configuration)
        {
            List<Tuple<LTSFile, ImplantPositionInfo>> ret = new List<Tuple<LTSFile, ImplantPositionInfo>>();

            // Shallow search: only files directly in the project folder with the position-file
            // extension are read.
            List<LTSFile> implantPositionFiles = await projectFile.LazyFolder.Value.GetFilesAsync(FolderDepth.Shallow, Constants.IMPLANT_POSITION_FILEEXTENSION);
            List<Tuple<int, JsonTreatment>> teetrWithIBTreatments = TeethWithImpantBasedTreatments(projectFile, configuration);

            foreach (var positionFile in implantPositionFiles)
            {
                ImplantPositionInfo iPInfo = await ExtractImplantPositionInfo(positionFile);
                // The `is { }` test succeeds when FirstOrDefault found a tuple, i.e. some
                // implant-based treatment exists for this tooth. A tooth with several such
                // treatments still adds its file once.
                if (teetrWithIBTreatments.FirstOrDefault(x => x.Item1 == iPInfo.ToothNumber) is { } teethWithIBTreatment)
                {
                    ret.Add(new Tuple<LTSFile, ImplantPositionInfo>(positionFile, iPInfo));
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds one entry per qualifying treatment, so a tooth with several appears several times.
        /// A treatment qualifies if its work type is implant based or nested, or if its ImplantType
        /// text field names a configured implant-based work type (compared case-insensitively).
        /// </summary>
        public static List<Tuple<int, JsonTreatment>> TeethWithImpantBasedTreatments(ProjectFile projectFile, Configuration configuration)
        {
            List<Tuple<int, JsonTreatment>> teetrWithIBTreatments = new List<Tuple<int, JsonTreatment>>();
            foreach (var workObject in projectFile.WorkObjects)
            {
                if (workObject.Treatments != null)
                {
                    foreach (var treatment in workObject.Treatments)
                    {
                        bool isImplantBased = false;
                        // implant positions CAN be defined for at least base data in implantbased single units; e.g. see PSFD
                        if (treatment.WorkType.IsImplantBased || treatment.WorkType.IsNestedWorktype)
                        {
                            isImplantBased = true;
                        }
                        else
                        {
                            // sometimes the worktype is not immplant based as this is not supported in implantworksin v used from older versions
                            var fieldValue = treatment.TextFields.Where(f => f.ShortName == "ImplantType").FirstOrDefault();
                            // The values "none" and "postandcore" are ruled out before the
                            // configuration lookup.
                            if (fieldValue != null && fieldValue.Value.ToLowerInvariant() != "none" && fieldValue.Value.ToLowerInvariant() != "postandcore")
                            {
                                // If GetWorkTypes returns null, the ?. chain yields null, the
                                // pattern fails, and the treatment is not counted.
                                if ((configuration.GetWorkTypes()?.Where(wt => wt.ShortName.ToLowerInvariant() == fieldValue.Value.ToLowerInvariant() && wt.IsImplantBased))?.FirstOrDefault() is { } workType)
                                {
                                    isImplantBased = true;
                                }
                            }
                        }
                        if (isImplantBased)
                        {
                            // Multi-die projects shift the key by 100, e.g. work object 36 becomes
                            // 136, which is the number the position file names must carry.
                            teetrWithIBTreatments.Add(new Tuple<int, JsonTreatment>(projectFile.IsMultiDie.Value ? workObject.Number + 100 : workObject.Number, treatment));
                        }
                    }
                }
            }
            return teetrWithIBTreatments;
        }

        /// <summary>
        /// Drops the library filter (with '*' removed) and everything before it, removes "_conid",
        /// cuts at the last underscore and keeps the final segment. E.g. filter "Lib*" with library
        /// "LibX_Ti_conid_v2" gives "X_Ti_conid_v2", then "X_Ti_v2", then "X_Ti", and returns "Ti".
        /// </summary>
        public static string ExtractMaterialInformation(ImplantPositionInfo ipi)
        {
            string ZALNOTORName = ipi.LibraryFilter.Replace("*", "");
            // If the filter name is absent, nothing is stripped from the selected library.
            int libraryStart = ipi.SelectedLibrary.IndexOf(ZALNOTORName);
            string positionLibrary = libraryStart < 0 ? ipi.SelectedLibrary : ipi.SelectedLibrary.Remove(0, libraryStart + ZALNOTORName.Length);
            positionLibrary = positionLibrary.Replace("_conid", "", StringComparison.OrdinalIgnoreCase);
            // With no underscore left, the remainder is returned as it stands.
            int posOfLastUnderscore = positionLibrary.LastIndexOf("_");
            if (posOfLastUnderscore > -1)
            {
                positionLibrary = positionLibrary.Remove(posOfLastUnderscore);
                positionLibrary = positionLibrary.Split("_").LastOrDefault();
            }
            return positionLibrary;
        }
    }
}
