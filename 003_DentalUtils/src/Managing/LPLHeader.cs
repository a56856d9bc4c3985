/*
 * Describes a header read from JSON, made of a version, a display name, a mode list kept as a
 * string and an optional licensed module name. The version can also be assembled from separate
 * Major, Minor, Build and Revision fields through write-only properties.
 */
using Dental.Utils.Core;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Managing
{
    public class LPLHeader
    {
        #region JSON
        
        [JsonConstructor]
        public LPLHeader() 
        { }
        
        #endregion
        
        public LPLHeader(Version v, string n, string m, string l)
        {
            Version = v;
            DisplayName = n;
            Modes = m;
            LicensedModuleName = l;
        }

        [JsonProperty]
        public Version Version { get; set; }

        [JsonProperty]
        public string DisplayName { get; set; }

        [JsonProperty]
        public string Modes { get; set; }

        /// <summary>
        /// Computed from Modes on each read and not serialized.
        /// </summary>
        [JsonIgnore]
        public EAppMode[] SupportedModes => Modes.AsEnums<EAppMode>();

        [JsonProperty]
        public int Major
        {
            set
            {
                Version v = Version ?? new Version(0, 0, 0, 0);
                Version = new Version(value, v.Minor, v.Build, v.Revision);
            }
        }

        [JsonProperty]
        public int Minor
        {
            set
            {
                Version v = Version ?? new Version(0, 0, 0, 0);
                Version = new Version(v.Major, value, v.Build, v.Revision);
            }
        }

        [JsonProperty]
        public int Build
        {
            set
            {
                Version v = Version ?? new Version(0, 0, 0, 0);
                Version = new Version(v.Major, v.Minor, value, v.Revision);
            }
        }

        [JsonProperty]
        public int Revision
        {
            set
            {
                Version v = Version ?? new Version(0, 0, 0, 0);
                Version = new Version(v.Major, v.Minor, v.Build, value);
            }
        }

        /// <summary>
        /// Left out of the JSON output when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LicensedModuleName { get; set; }
    }
}
