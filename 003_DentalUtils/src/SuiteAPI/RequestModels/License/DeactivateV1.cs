/*
 * Request body naming the module and license key to deactivate.
 */
namespace Dental.Utils.SuiteAPI.RequestModels.License;

public class DeactivateV1
{
    public string ModuleKey { get; set; }
    public string LicenseKey { get; set; }
}
