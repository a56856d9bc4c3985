/*
 * Serializable record of one marker: an integer ID, a name, library and export identifiers, an
 * axis description, four transforms, dental-object handles and a display label. The constructor
 * sets every transform to identity and the name to empty, so unset transforms act as no-ops rather
 * than zero matrices. The string identifiers and DentalObject keep their default values.
 */
using System.Numerics;
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLibPP.Core;
using Dental.Utils;
using Dental.Utils.License;
using Newtonsoft.Json;

namespace Dental.CAD.Models
{
    public class MarkerModel
    {
        public MarkerModel(int id)
        {
            ID = id;
            Name = string.Empty;

            AxisAsymmetric = null;
            AxisTransform = Matrix4x4.Identity;
            TotalJawTransform = Matrix4x4.Identity;
            AbutmentTransform = Matrix4x4.Identity;
            MeshTransform = Matrix4x4.Identity;

            CustomMarkerDentalObjectHandle = default;
        }

        [JsonProperty]
        public int ID
        {
            get;
            set;
        }

        [JsonProperty]
        public string Name
        {
            get;
            // Settable only from code in the same assembly.
            internal set;
        }

        [JsonProperty]
        public string ZalnotorLibrary
        {
            get;
            set;
        }

        [JsonProperty]
        public string ScanBodyFor3ShapeExport
        {
            get;
            set;
        }

        [JsonProperty]
        public AxisAsymmetric AxisAsymmetric
        {
            get;
            set;
        }

        [JsonProperty]
        public Matrix4x4 AxisTransform
        {
            get;
            set;
        }

        [JsonProperty]
        public Matrix4x4 TotalJawTransform
        {
            get;
            set;
        }

        [JsonProperty]
        public Matrix4x4 AbutmentTransform
        {
            get;
            set;
        }

        [JsonProperty]
        public Matrix4x4 MeshTransform
        {
            get;
            set;
        }

        [JsonProperty]
        public eDentalObject CustomMarkerDentalObjectHandle
        {
            get;
            set;
        }

        [JsonProperty]
        public eDentalObject DentalObject
        {
            get;
            set;
        }

        /// <summary>
        /// Under the Basedesign license, every marker shows the same localized "Marker" label.
        /// Otherwise the ID and name are joined by a colon and two spaces, e.g. ID 3 named Implant
        /// gives "3:  Implant".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Resources.AppLicense is ELicense.Basedesign)
                {
                    return string.Format(Resources.GetString("Marker"));
                }
                else
                    return $"{ID}:  {Name}";
            }
        }
    }
}
