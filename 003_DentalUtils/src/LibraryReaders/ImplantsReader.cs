/*
 * Defines the JSON configuration tree for implant libraries: ImplantLibraryInfo lists
 * ImplantConfig entries, each with ImplantTypeConfig types, each of which can have
 * ImplantSubtypeConfig subtypes. Members marked JsonProperty are read and written by
 * Newtonsoft.Json, while SupplierOrderingNr is excluded. CalculateGeometryName on a subtype
 * resolves a geometry base name, falling back to the parent type's support file when the subtype
 * has none.
 */
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Nito.AsyncEx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Windows.UI.ApplicationSettings;

namespace Dental.Utils.LibraryReaders
{
    public class ImplantSubtypeConfig : Dental.Utils.MVVM.PropertyChangedBase
    {
        [JsonProperty]
        public string Keyword;

        [JsonProperty]
        public string DisplayInformation { get; set; }

        [JsonProperty]
        public string SupportFilename { get; set; }

        [JsonProperty]
        public string ComputedGeometryName { get; set; }

        [JsonProperty]
        public string GeometryDisplayName { get; set; }

        [JsonProperty]
        public string MaterialFilter { get; set; }

        /// <summary>
        /// Prefers the subtype's SupportFilename over the type's; with neither, it logs and returns
        /// null, as it does for a null type. A found name goes through
        /// Legacy.GetFileNameWithoutExtension, gets a trailing dot, and has "dummygeo" replaced
        /// case-insensitively by "geo", e.g. "Dummygeo_4mm" becomes "geo_4mm.".
        /// </summary>
        public string CalculateGeometryName(ImplantTypeConfig iTC)
        {
            string gname = null;

            if (iTC == null)
                return gname;

            if (!string.IsNullOrEmpty(SupportFilename))
            {
                gname = SupportFilename;
            }
            else if (!string.IsNullOrEmpty(iTC.SupportFilename))
            {
                gname = iTC.SupportFilename;
            }
            else
            {
                RunningLog.Instance.WriteLine("Missing geometry info from implants library " + iTC.DisplayInformation + " | " + this.DisplayInformation);
            }
            if (!string.IsNullOrEmpty(gname))
            {
                gname = Legacy.GetFileNameWithoutExtension(gname) + ".";
                gname = gname?.Replace("dummygeo", "geo", StringComparison.OrdinalIgnoreCase);
            }
            return gname;
        }
    }

    public class ImplantTypeConfig
    {
        [JsonProperty]
        public string Keyword;

        [JsonProperty]
        public string DisplayInformation { get; set; }

        [JsonProperty]
        public string Material { get; set; }

        [JsonProperty]
        public string MaterialFilter { get; set; }

        [JsonProperty]
        public string SupportFilename { get; set; }

        [JsonProperty]
        public string ComputedGeometryName { get; set; }

        [JsonProperty]
        public string GeometryDisplayName { get; set; }
        [JsonProperty]
        public List<ImplantSubtypeConfig> subtypeConfigs;
    }

    public class ImplantConfig
    {
        [JsonProperty]
        public string LibraryName;

        [JsonProperty]
        public string LibraryNameWithoutVersion;

        [JsonProperty]
        public string DisplayInformation;

        [JsonProperty]
        public string SupplierName;

        [JsonProperty]
        public string SupplierSystem;

        [JsonProperty]
        public string ShortName;

        /// <summary>
        /// Excluded from JSON, so after deserialization it holds int.MaxValue until code assigns a
        /// number.
        /// </summary>
        [JsonIgnore]
        public int SupplierOrderingNr = int.MaxValue;

        [JsonProperty]
        public string VersionNumber;

        [JsonProperty]
        public List<ImplantTypeConfig> typeConfigs;

        /// <summary>
        /// The setter is internal, yet JsonProperty lets Newtonsoft.Json set it during
        /// deserialization.
        /// </summary>
        [JsonProperty]
        public bool AreMoreVersion { get; internal set; }
    }

    public class ImplantLibraryInfo
    {
        [JsonProperty]
        public string Version { get; set; }
        [JsonProperty]
        public List<ImplantConfig> ImplantConfigs;
    }

    public class VersionInfo
    {
        [JsonProperty]
        public string Version { get; set; }
    }
}
