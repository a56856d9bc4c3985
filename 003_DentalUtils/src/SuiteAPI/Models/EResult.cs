using Nito.AsyncEx;
using System.Collections.Concurrent;
using System.Linq;

namespace Dental.Utils.SuiteAPI.Models
{
    /// <summary>
    /// The result of request to the Dental.Portal.
    /// If an error occurs, an excepetion is thrown with this Error as Error.Message.
    /// If all goes well, the next parameters may be available in the result
    /// If all goes not so well and a handled execption is obtained, Error might be a non-Success value. Other parameters are not available.
    /// Some of the Error code are meant to be shared between Server and clients. These are marked with a "--".
    /// Simple functions and/or calls to external systems can also return errors like <see cref="System.Net.WebException"/>, add those return values in here
    /// </summary>
    public enum EResult
    {
        /// <summary>
        /// Error not set. This is a default state.
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// (-- Success), Portal server reported success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Codes are grouped by range: small numbers for object errors, 0x10000 and up for license,
        /// 0x20000 and up for login, 0x40000000 and up for transport.
        /// </summary>
        AccessDenied = 5,   // The requested object cannot be checked out
        NotFound = 6,       // The object could not be found, data is cannot be located

        /// <summary>
        /// 65537 is 0x10001, the first code of the license group.
        /// </summary>
        NoLicense = 65537,  // There is no license for the requested application/action
        LicenseUsed = 65538, // The license is in use and cannot be checked out now, try again
        LicenseExpired = 65539, // The license has expired
        DongleAlreadyUsed = 65540, // The dongle number is already used for another new license
        LicenseAlreadyUsedWithOtherDongle = 65541, // a license is already connected to another dongle
        AlreadyActivated = 65542, // The machine has already been activated
        /// <summary>
        /// 131076 is 0x20004. It lies in the login group although listed with the license codes.
        /// </summary>
        InvalidToken = 131076, // The MachineKey has expired

        InvalidLogin = 131073, // The username/email could not be found in the Dental.Portal database
        InvalidPassword = 131074, // The password has invalid characters
        UserLocked = 131075,    // The user has been blocked by a Portal Administrator

        AccountError = 196353, // The account is corrupted

        /// <summary>
        /// 1073741825 is 0x40000001, the start of the connection group.
        /// </summary>
        NoServer = 1073741825, // The server could not be found
        NoConnection = 1073741826, // No Internet connection
        IncorrectVersion = 1073741827, // The version of the request does not match all the server needs
        BadRequest = 1073741828, // The request should not be modified.

        /// <summary>
        /// 1073807105 is 0x40010001, a subgroup of connection errors for failures in the client or
        /// server.
        /// </summary>
        ClientError = 1073807105, // the WebRequest.GetResponse call could not be completed because an unknown error occured.
        ServerError = 1073807106, 

        /// <summary>
        /// Import errors use hex values from 0x16000001, separate from the other groups.
        /// </summary>
        FilePending = 0x16000001,   // A file from Importer could not be processed.
        NotValid = 0x16000002, // The imported file is not valid.
    }
}
