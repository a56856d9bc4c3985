using System.Linq;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// The result of request to the Dental.Portal.
    /// If an error occurs, an excepetion is thrown with this Error as Error.Message.
    /// If all goes well, the next parameters may be available in the result
    /// If all goes not so well and a handled execption is obtained, Error might be a non-Success value. Other parameters are not available.
    /// Some of the Error code are meant to be shared between Server and clients. These are marked with a "--".
    /// Simple functions and/or calls to external systems can also return errors like .
    /// Add those return values in here
    /// </summary>
    public enum EResult
    {
        /// <summary>
        /// The numbers here are not those of Dental.Utils.SuiteAPI.Models.EResult, where the same
        /// names carry other values. For example NoLicense is 1 here and 65537 there, so map by
        /// name between the two.
        /// </summary>
        Success = 0,                    // server reported success
        NoLicense = 1,                  // There is no license for the requested application/action
        LicenseUsed = 2,                // The license is in use and cannot be checked out now, try again
        IncorrectVersion = 3,           // The version of the request does not match all the server needs
        NoServer = 4,                   // The server could not be found
        InvalidPassword = 5,            // The password has invalid characters
        InvalidLogin = 6,               // The username/email could not be found in the Dental.Portal database
        NotUnique = 7,                  // The object could not be uniquely identified on the server
        AccessDenied = 8,               // Permission to the object is not available
        NotFound = 9,                   // The object name or id cannot be located
        InvalidName = 10,               // The name has invalid characters
        NoAdmin = 11,                   // Account administratoring actions are not possible.
        AccountError = 12,              // The account is corrupted
        NotEmpty = 13,                  // A name or parameter has not been specified but is required.
        NotValid = 14,                  // A file uploaded with a request is invalid (null, 0-length).
        NotCheckedOut = 15,             // The object is not checked out
        CheckedOut = 16,                // The object has been checked out
        FilePending = 17,               // A file belonging to the object has not been downloaded from the uploader yet
        NoConnection = 18,              // Connection cannot be made to the Portal Server
        NoSpace = 19,                   // The account has insufficient space for the file upload.
        ExistsAlready = 20,             // The account has a context with the given name.
        Locked = 21,
        ExistsInOtherOrganization = 22, // The user name (email) is already used in another organization
        SpaceExpired = 23,              // The space has not been renewed
        NoOrg = 24,                     // User is not in an organization
        LicenseExpired = 25,            // The license has expired
        AlreadyLoggedIn = 26,           // The user has been logged into another machine/CheckOutSession
        UserLocked = 27,                // The user has been blocked by a Portal Administrator
        UserNotActivated = 28,          // The user still needs to activate his new user account
        /// <summary>
        /// Value 29 is skipped, so a raw 29 has no named member and prints as the number.
        /// </summary>
        DecimalParseError = 30,
        NoPricesDefined = 31,           // There are no prices (available) for the requested license
        PricesDefined = 32,             // The are prices defined and the action cannot continue. This also happens when trying to change a price structure.
        AlreadyActivated = 33,           // The key is already activated
        /// <summary>
        /// Client-side failures sit at 126 and 127, away from the portal codes, and the license
        /// export errors follow from 128 upwards.
        /// </summary>
        ClientError = 126,              // the WebRequest.GetResponse call could not be completed because an unknown error occured. Often this is a sign that the request (data may be to long for the request).
        ServerError = 127,              // the exception on the server Portal server could not be properly handled. 
        PricelistMissing = 128,         // The pricelist is not in the Portal
        MissingArticles = 129,          // A license is configured without articles
        DuplicateArticles = 130,        // A license article is already exported
        DuplicatePricelists = 131,      // A business partner has more than one pricelist
        DongleAlreadyUsed = 132,        // The dongle number is already used for another new license
        LicenseAlreadyUsedWithOtherDongle = 133, // a license is already connected to another dongle
        /// <summary>
        /// The fixed values are shared with the server, so renumbering breaks decoding of results.
        /// </summary>
        InvalidToken = 134,             // The MachineKey has expired
        TrialPeriodExceeded = 135,      // The trial period of the license has been exceeded
        NewOrderNotesAvailable = 136,   // Order notes have been modified
    }

    /// <summary>
    /// None is 0, so an unset angulation is the default.
    /// </summary>
    public enum EScrewAngulation
    {
        None = 0,
        ZALNOTOR = 1,
        Standard = 2
    }
}
