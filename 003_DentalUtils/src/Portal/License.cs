using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Only members marked JsonProperty are serialized; AppVersionString is written alongside
    /// AppVersion as text.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class License : PropertyChangedBase
    {
        public License()
        {
            LicensedUTC = new(UID(nameof(LicensedUTC)));
            GracePeriodUTC = new(UID(nameof(GracePeriodUTC)));
            Module = new(UID(nameof(Module)));
            AppDownloadURI = new(UID(nameof(AppDownloadURI)));
            AppMoreInformationURI = new(UID(nameof(AppMoreInformationURI)));
            AppVersion = new(UID(nameof(AppVersion)));
            // AllowDemo and LicenseType are non-nullable, so an unset licence reads as no demo and
            // the enum's default value.
            AllowDemo = new UIPropertyS<bool>(UID(nameof(AllowDemo)));
            LicenseType = new UIPropertyS<ELicenseType>(UID(nameof(LicenseType)));
        }
        
        /// <summary>
        /// Product activation time as UTC. null if license is not active.
        /// </summary>
        [JsonProperty] public UIPropertyN<DateTime> LicensedUTC { get; }

        /// <summary>
        /// Product grace period time as UTC. null if license is not active or grace period is unlimited.
        /// </summary>
        [JsonProperty] public UIPropertyN<DateTime> GracePeriodUTC { get; }

        /// <summary>
        /// API name. The remote name of the module to which this license descriptor applies.
        /// </summary>
        [JsonProperty] public UIPropertyC<string> Module { get; }

        /// <summary>
        /// App version.
        /// </summary>
        [JsonProperty] public UIPropertyC<Version?> AppVersion { get; }

        /// <summary>
        /// AppVersion as string.
        /// </summary>
        [JsonProperty] public string AppVersionString => AppVersion?.Value?.ToString()!;

        /// <summary>
        /// Link to download the app from.
        /// </summary>
        [JsonProperty] public UIPropertyC<string?> AppDownloadURI { get; }

        /// <summary>
        /// URI of a background page that may explain the update with more details.
        /// </summary>
        [JsonProperty] public UIPropertyC<string?> AppMoreInformationURI { get; }

        /// <summary>
        /// If set, allow the application to be used for demo purposes.
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> AllowDemo { get; }

        /// <summary>
        /// License type.
        /// </summary>
        [JsonProperty] public UIPropertyS<ELicenseType> LicenseType { get; }
    }
}
