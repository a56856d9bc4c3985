/*
 * Request body for license activation, also reused by License.CheckLicenseKeyV1; OrgID defaults to
 * null.
 */
using System;

namespace Dental.Utils.SuiteAPI.RequestModels.License;

public class ActivateV1
{
    public string  ModuleKey  { get; set; }
    public Version ModuleVersion { get; set; }
    public string LicenseKey { get; set; }
    public string DongleID { get; set; }
    public Guid? OrgID { get; set; } = null;
}
