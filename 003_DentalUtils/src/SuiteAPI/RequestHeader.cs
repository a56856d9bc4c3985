/*
 * Holds request header names as string constants so every sender and reader uses one spelling;
 * UserPassword is sent as userPWD.
 */
namespace Dental.Utils.SuiteAPI
{
    public static class RequestHeader
    {
        public const string UserName = "userName";
        public const string UserPassword = "userPWD";
        public const string MachineKey = "machineKey";
        public const string BrandID = "brandID";
        public const string ResellerID = "resellerID";
        public const string ClientVersion = "clientVersion";

    }
}
