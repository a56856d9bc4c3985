/*
 * Holds the license data for one module, with a DebuggerDisplay that shows the module key, the
 * license type and both end dates. FakeLicense builds a Full license for a given module key with
 * demo allowed, both version bounds set to Resources.AppVersion and empty URIs.
 */
using System;
using System.Diagnostics;
using Dental.Utils.Portal;
using Newtonsoft.Json;

namespace Dental.Utils.SuiteAPI.Models
{
    [DebuggerDisplay("{ModuleKey}: {LicenseType} - until: {LicensedUntilUTC}, grace-period: {GracePeriodEndUTC}")]
    public class LicenseV1
    {
        public string   ModuleKey        { get; set; }
        public Version  LatestVersion    { get; set; }
        public Version  MinVersion       { get; set; }
        public string   DownloadURI      { get; set; }
        public string   MoreInformationURI { get; set; }
        public bool     AllowDemo        { get; set; }
        public ELicenseType LicenseType  { get; set; }
        /// <summary>
        /// FakeLicense sets this 150 days after creation and sets the grace period end at 180 days,
        /// which leaves a 30-day gap between them.
        /// </summary>
        public DateTime? LicensedUntilUTC  { get; set; }
        public DateTime? GracePeriodEndUTC { get; set; }
        /// <summary>
        /// FakeLicense leaves InstallerBased false and KeyPart null.
        /// </summary>
        public bool     InstallerBased   { get; set; }
        public string   KeyPart          { get; set; }
        /// <summary>
        /// FakeLicense copies its optional encKey argument here, so the value is null when that
        /// argument is omitted.
        /// </summary>
        public string   PrivateEncryptionKey { get; set; }

        /// <summary>Used when no Internet connection exists, so that app will still be 
        /// able to start working.</summary>
        public static LicenseV1 FakeLicense(string m, string encKey = null) => new()
        {
            ModuleKey           = m,
            DownloadURI         = string.Empty,
            MoreInformationURI  = string.Empty,
            AllowDemo           = true,
            LatestVersion       = Resources.AppVersion,
            MinVersion          = Resources.AppVersion,
            LicenseType         = ELicenseType.Full,
            LicensedUntilUTC    = DateTime.UtcNow.Add(new TimeSpan(150, 0, 0, 0)), // 5 months!?
            GracePeriodEndUTC   = DateTime.UtcNow.Add(new TimeSpan(180, 0, 0, 0)),
            PrivateEncryptionKey = encKey,
        };
    }
}
