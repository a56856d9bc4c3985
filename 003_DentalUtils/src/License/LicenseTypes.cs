/*
 * License enums and an asynchronous licensing contract that adds, verifies and removes licenses by
 * license and hardware ID and reports each outcome as an EStatus.
 */
using System.Threading.Tasks;

namespace Dental.Utils.License
{
    public enum ELicense
    {
        Undefined = 0,
        Demo = 1,
        GracePeriod = 2,
        Valid = 3,
        NoLicensing = 4,
        Trial = 5,
        PayPerUse = 6,
        One = 7,
        Basedesign = 8,
        Implantologie = 9,
        Encode = 10,
        CTCloudRegular = 11,
        DentalPCMini = 12,
        Superadmin = 13,
        /// <summary>
        /// From here on, members have no explicit value and continue from Superadmin = 13: Goods is
        /// 14, Blue 15, ImplantFlag 16, GoodsImplant 17, LegacyBridge 18 and PrintStudioOffOnly 19,
        /// so a member inserted above would shift them.
        /// </summary>
        Goods,
        Blue,
        ImplantFlag,
        GoodsImplant,
        LegacyBridge,
        PrintStudioOffOnly,
    }

    public enum EStatus
    {
        ServerError = 0,
        AccessDenied = 1,
        Invalid = 2,
        Valid = 3,
        GracePeriod = 4,
        Used = 5,
    }

    public interface ILicense
    {
        string GetAppName();
        Task<EStatus> AddLicense(string licenseID, string hardwareID);
        Task<EStatus> VerifyLicense(string licenseID, string hardwareID);
        Task<EStatus> RemoveModule(string module);
        Task<EStatus> RemoveLicense(string licenseID, string hardwareID);
        Task<EStatus> CheckLicense();
    }
}
