/*
 * Holds one abutment's library, transform and article data, and writes two export files for a
 * tooth number: an implant position XML file and a marker STL file. Both writers return false
 * without writing when the Zalnotor library or the project name from DataManager is blank. Both
 * multiply the stored or looked-up transformation by the caller's global transform.
 */
using System;
using Dental.Utils.Core.IO;
using Dental.Utils.Core;
using Dental.CAD.Logic.Encode;
using System.Numerics;
using System.Threading.Tasks;
using Dental.Utils.MVVM;
using Dental.VisLib;
using Dental.CAD.Manager;
using Dental.Utils;
using Dental.VisLibPP.Core;
using Dental.CAD.Tools;

namespace Dental.CAD.Models.Encode
{
    public class AbutmentInformation
    {
        /// <summary>
        /// Written as the coordinate system of each implant position file.
        /// </summary>
        public const string CoordinateSystemString = "OpticalModelScan";

        /// <summary>
        /// A library name ending in this suffix gets it replaced by a lone asterisk in the position
        /// file.
        /// </summary>
        public const string ReplaceInFilename = "-geo*";

        /// <summary>
        /// Strings start empty rather than null, while Component stays null and Height and Code
        /// stay 0.
        /// </summary>
        public AbutmentInformation()
        {
            ZalnotorLibrary = string.Empty;
            Transformation = Matrix4x4.Identity;
            ImplantDiameter = 0;
            ArticleNumber = string.Empty;
            LibraryName = string.Empty;
            TypeConfigKW = string.Empty;
            SubtypeConfigKW = string.Empty;
            PlatformSwitched = false;
            MaterialShortName = string.Empty;
        }

        public string ZalnotorLibrary { get; set; }

        public string Component { get; set; }

        public Matrix4x4 Transformation { get; set; }

        public int ImplantDiameter { get; set; }

        public string ArticleNumber { get; set; }

        public bool PlatformSwitched { get; set; }

        public int Height { get; set; }

        public byte Code { get; set; }

        public string LibraryName { get; set; }

        public string TypeConfigKW { get; set; }

        public string SubtypeConfigKW { get; set; }

        public string MaterialShortName { get; set; }

        public async Task<bool> WriteImplantPositionFileAsync(LTSFolder destination, int tn, Matrix4x4 globalT)
        {
            if(string.IsNullOrWhiteSpace(this.ZalnotorLibrary))
                return false; // couldn't write this file because ZALNOTOR library name is empty

            // ZalnotorType receives ImplantDiameter. System.Numerics matrices act on row vectors,
            // so Transformation is applied first and globalT second.
            ImplantPosition implPosContent = new ImplantPosition
            {
                ZalnotorType = this.ImplantDiameter,
                MatrixImplantGeometry = VisLib.Extensions.ConvertMatrix(this.Transformation * globalT)
            };
            
            string library = string.Empty;

            if(this.ZalnotorLibrary != null)
            {
                // Keeps the text before the first colon, trimmed and with spaces removed. "Lib A
                // -geo*: x" becomes "LibA-geo*" and then "LibA*".
                library = this.ZalnotorLibrary.Split(':')[0].Trim().Replace(" ", "");
                if (library.EndsWith(AbutmentInformation.ReplaceInFilename, StringComparison.OrdinalIgnoreCase))
                {
                    library = library.Replace(AbutmentInformation.ReplaceInFilename, "*", StringComparison.OrdinalIgnoreCase);
                }
            }
            
            implPosContent.ZalnotorLibrary = library;
            implPosContent.CoordinateSystem = AbutmentInformation.CoordinateSystemString;
            implPosContent.Library = this.LibraryName;
            implPosContent.Type = this.TypeConfigKW;
            implPosContent.Subtype = this.SubtypeConfigKW;

            // The project name is checked after the content is built, and a blank name returns
            // false before anything is written.
            var dentalProjectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            if(string.IsNullOrWhiteSpace(dentalProjectName))
                return false; // couldn't write this file because Dental project name is empty

            // The resource string gives the whole file name, extension included, formatted with
            // the project name and the tooth number.
            var fileName = Resources.GetString("ImplantPositionFile", dentalProjectName, tn); // like [projectname]-TN3[XXX]-Position.xml // this string includes extension already

            // Returns true only when the XML serializer returns a non-null result.
            return (await DataStorage.SerializeXMLData(destination, fileName, implPosContent)) != null;
        }

        public async Task<bool> WriteMarkerFileAsync(LTSFolder destination, int tn, Matrix4x4 globalT)
        {
            // Tooth number 0 is rejected along with a blank library name.
            if(string.IsNullOrWhiteSpace(this.ZalnotorLibrary) ||
               tn == 0)
                return false; // couldn't write this file because ZALNOTOR library name is empty or tooth number is missing

            var dentalProjectName = DataManager.Instance.GetData(EDataManagerDataType.ProjectName);
            if(string.IsNullOrWhiteSpace(dentalProjectName))
                return false; // couldn't write this file because Dental project name is empty

            var fileName = Resources.GetString("MarkerFile", dentalProjectName, tn); // like [projectname]-TN3-Marker.stl

            // Get marker from collection
            var marker = AbutmentCollection.Instance.GetMarker(tn);
            // The marker's transform comes from the abutment ID of its own dental object and is
            // multiplied by globalT before the STL is written.
            eDentalObject m = marker.CustomMarkerDentalObjectHandle;
            return await Tools.Tools.WriteStlToFileAsync(m, destination, fileName, false, false, AbutmentCollection.Instance.GetTransformation(AbutmentCollection.Instance.GetAbutmentID(m)) * globalT);
        }
    }
}
