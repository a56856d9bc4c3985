/*
 * Defines portal data models: a user record, a login credential holder with its password rule, a
 * work type, and a mapping from suite API result codes to the local result enum. Each model
 * derives from PropertyChangedBase and keeps its data in UI property wrappers created in the
 * constructor under a UID key. Derived values are built with UIAutoCompute from source wrappers,
 * and most of them are marked JsonIgnore so they are not serialized. Copying a User goes through
 * CopyTo, and CopyFieldsTo adds the address collection to the base field copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

using Dental;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM.ManagedCollections;
using SuiteAPIModels = Dental.Utils.SuiteAPI.Models;
using Dental.Utils.SuiteAPI.Models;
using Newtonsoft.Json;
using static Dental.Utils.Portal.Address;

namespace Dental.Utils.Portal;

#region User

/// <summary>
/// Portal user profile with identity, naming, picture, organization, notification and app
/// preference values, plus derived display values such as initials and country or language names.
/// </summary>
public class User : PropertyChangedBase , IDifferential
{
    //----------------------------------------------------------------------------
    // Backed properties
    //----------------------------------------------------------------------------

    [JsonProperty] public UIPropertyS<Guid> ID { get; }
    /// <summary>
    /// Reads the current value of the Deleted wrapper.
    /// </summary>
    public bool IsDeleted() => Deleted.Value;


    [JsonProperty] public UIPropertyS<bool> Deleted { get; }
    [JsonProperty] public UIPropertyS<Guid> ProfileID { get; }
    [JsonProperty] public UIPropertyC<string> EMail { get; }
    [JsonProperty] public UIPropertyC<string> Title { get; }
    [JsonProperty] public UIPropertyC<string> Firstname { get; }
    [JsonProperty] public UIPropertyC<string> Lastname { get; }
    [JsonProperty] public UIPropertyN<Guid> PictureID { get; }
    [JsonProperty] public UIPropertyN<Guid> SignatureImageID { get; }
    /// <summary>
    /// The JsonIgnore wrappers from here to HasSignatureImage are computed in the constructor from
    /// other wrappers and are not serialized.
    /// </summary>
    [JsonIgnore] public UIPropertyC<string> Initials { get; }
    [JsonIgnore] public UIPropertyC<string> EmptiedInitials { get; }
    [JsonIgnore] public UIPropertyS<bool> HasPicture { get; }
    [JsonIgnore] public UIPropertyC<Uri> Picture { get; }
    [JsonIgnore] public UIPropertyC<Uri> SignatureImage { get; }
    [JsonIgnore] public UIPropertyS<bool> HasSignatureImage { get; }

    [JsonIgnore] public UIPropertyC<string> UserLanguage { get; }

    [JsonProperty] public UIPropertyC<string> Info { get; }
    [JsonProperty] public UIPropertyC<string> Comment { get; }
    [JsonProperty] public UIPropertyC<string> HomePage { get; }
    [JsonProperty] public UIPropertyS<bool> HasShare360 { get; }
    [JsonProperty] public UIPropertyN<Guid> CountryID { get; }
    [JsonIgnore] public UIPropertyC<string> Country { get; }
    [JsonProperty] public UIPropertyN<Guid> LanguageID { get; } // id from system language list
    [JsonProperty] public UIPropertyC<string> Language {  get; }
    [JsonProperty] public UIPropertyS<bool> AcceptData { get; }
    [JsonProperty] public UIPropertyS<bool> NotifyByMail { get; }
    [JsonProperty] public UIPropertyS<bool> NotifyDataAvailable { get; }
    [JsonProperty] public UIPropertyN<EUserRole> Role { get; }
    [JsonProperty] public UIPropertyN<bool> CanOrder { get; }

    [JsonProperty] public UIPropertyN<DateTime> Requested { get; }
    [JsonProperty] public UIPropertyN<Guid> OrgID { get; }
    [JsonProperty] public UIPropertyC<string> OrgName { get; }
    [JsonProperty] public UIPropertyC<string> OrgDisplayName { get; }

    [JsonProperty] public UIPropertyN<bool> ApprovedByMember { get; }
    [JsonProperty] public UIPropertyN<bool> ApprovedByOrganization { get; }

    [JsonProperty] public UIPropertyN<Guid> GroupID { get; }

    /// <summary>
    /// Public readonly field rather than a wrapper; CopyFieldsTo syncs it explicitly into the
    /// target User.
    /// </summary>
    [JsonProperty] public readonly CompatibleCollection<Address> Addresses = new CompatibleCollection<Address>();

    [JsonProperty] public UIPropertyS<int> AppThemeID { get; }
    /// <summary>
    /// Public field derived from AppThemeID by a plain int-to-enum cast with no range check, so an
    /// ID outside the enum yields an unnamed ETheme value.
    /// </summary>
    [JsonIgnore] public UIPropertyS<SettingsStoreBase.ETheme> AppTheme;
    [JsonProperty] public UIPropertyS<int> AppLanguageID { get; }

    [JsonProperty] public UIPropertyC<string> DentalNotation { get; }
    [JsonProperty] public UIPropertyN<DateTime> LastNewsCheckUTC { get; }

    [JsonProperty] public UIPropertyS<bool> HasOrgAddress { get; }

    [JsonIgnore] public UIPropertyS<bool> IsMemberOf { get; }

    //----------------------------------------------------------------------------
    // ctor + copy
    //----------------------------------------------------------------------------

    public User()
    {
        // Source wrappers must be assigned before any computed wrapper that reads them, because
        // UIAutoCompute.Get receives the source instance. For example, PictureID comes before
        // HasPicture and Picture, and Initials and Picture come before EmptiedInitials.
        Deleted = new(UID(nameof(Deleted)));
        ID = new(UID(nameof(ID)));
        ProfileID = new(UID(nameof(ProfileID)));
        EMail = new(UID(nameof(EMail)));
        Title = new(UID(nameof(Title)));
        Firstname = new(UID(nameof(Firstname)));
        Lastname = new(UID(nameof(Lastname)));
        PictureID = new(UID(nameof(PictureID)));
        HasPicture = new(UID(nameof(HasPicture)), UIAutoCompute.Get(PictureID, a => a != null));
        // PortalServices.Instance is read with a null-conditional, so Picture is null while no
        // service instance exists as well as when PictureID is null. The value 256 is passed
        // through to PictureUri.
        Picture = new(UID(nameof(Picture)), UIAutoCompute.Get(PictureID, a => PortalServices.Instance?.PictureUri(a, 256)), false);
        SignatureImageID = new(UID(nameof(SignatureImageID)));
        HasSignatureImage = new(UID(nameof(HasSignatureImage)), UIAutoCompute.Get(SignatureImageID, s => s != null));
        Info = new(UID(nameof(Info)));
        Comment = new(UID(nameof(Comment)));
        HomePage = new(UID(nameof(HomePage)));
        HasShare360 = new(UID(nameof(HasShare360)));
        CountryID = new(UID(nameof(CountryID)));
        LanguageID = new(UID(nameof(LanguageID)));
        IsMemberOf = new(UID(nameof(IsMemberOf)));
        AppThemeID = new(UID(nameof(AppThemeID)));
        AppLanguageID = new(UID(nameof(AppLanguageID)));

        DentalNotation = new(UID(nameof(DentalNotation)));
        // A null LanguageID is looked up as Guid.Empty, and a missing entry gives a null name
        // through the null-conditional. Country on the next line follows the same rule.
        UserLanguage = new(UID(nameof(UserLanguage)), UIAutoCompute.Get(LanguageID, a => LanguageDataService.Instance.Lookup(a ?? Guid.Empty)?.Name.Value), false);
        Country = new(UID(nameof(Country)), UIAutoCompute.Get(CountryID, a => CountryDataService.Instance.Lookup(a ?? Guid.Empty)?.Name.Value), false);
        AppTheme = new(UID(nameof(AppTheme)), UIAutoCompute.Get(AppThemeID, id => (SettingsStoreBase.ETheme)id));

        // Takes the first character of each name, upper-cased, and skips a name that is null or
        // empty. For example, "anna" and "smith" give "AS", a null first name with "smith" gives
        // "S", and two empty names give "".
        string ComputeInitials(string firstname, string lastname)
        {
            return (string.IsNullOrEmpty(firstname) ? string.Empty : firstname.Substring(0, 1).ToUpper())
                    + (string.IsNullOrEmpty(lastname) ? string.Empty : lastname.Substring(0, 1).ToUpper());
        }

        AcceptData = new(UID(nameof(AcceptData)));
        NotifyByMail = new(UID(nameof(NotifyByMail)));
        NotifyDataAvailable = new(UID(nameof(NotifyDataAvailable)));
        Role = new(UID(nameof(Role)));
        CanOrder = new(UID(nameof(CanOrder)));
        Requested = new(UID(nameof(Requested)));
        OrgID = new(UID(nameof(OrgID)));
        OrgName = new(UID(nameof(OrgName)));
        OrgDisplayName = new(UID(nameof(OrgDisplayName)));
        GroupID = new(UID(nameof(GroupID)));

        ApprovedByMember = new(UID(nameof(ApprovedByMember)));
        ApprovedByOrganization = new(UID(nameof(ApprovedByOrganization)));
        Language = new(UID(nameof(Language)));
        LastNewsCheckUTC = new(UID(nameof(LastNewsCheckUTC)));
        HasOrgAddress = new(UID(nameof(HasOrgAddress)));
        Initials = new(UID(nameof(Initials)), UIAutoCompute.Get(Firstname, Lastname, ComputeInitials));
        // Empty string whenever Picture is non-null, otherwise the current Initials. For example,
        // with no picture and initials "AS", the value is "AS".
        EmptiedInitials = new(UID(nameof(EmptiedInitials)), UIAutoCompute.Get(Initials, Picture, (a, b) => b != null ? string.Empty : a));
    }

    /// <summary>
    /// Chaining to the parameterless constructor creates every wrapper before CopyTo writes values
    /// into them.
    /// </summary>
    public User(User data) : this()
    {
        data.CopyTo(this);
    }

    //----------------------------------------------------------------------------
    // Overrides
    //----------------------------------------------------------------------------

    protected override bool CopyFieldsTo(IPropertyChanged dst)
    {
        // Runs the base field copy first. When the target is a User, it also syncs Addresses and
        // reports true even if the base copy reported false.
        bool done = base.CopyFieldsTo(dst);
        if (dst is User u)
        {
            u.Addresses.SyncCollection(Addresses);
            done = true;
        }
        return done;
    }

    /// <summary>
    /// Gives "Anna Smith" when Firstname has non-whitespace text. Otherwise it gives only
    /// Lastname's value, which may itself be null.
    /// </summary>
    public override string ToString() 
        => (!string.IsNullOrWhiteSpace(Firstname.Value)) ? Firstname.Value + " " + Lastname.Value : Lastname.Value;
}

#endregion User


#region UserToken

/// <summary>
/// Holds a login, a password and a machine key as wrappers, and carries the shared password rule in
/// both .NET and JavaScript regex form.
/// </summary>
public class UserToken : PropertyChangedBase
{
    //----------------------------------------------------------------------------
    // Properties
    //----------------------------------------------------------------------------

    [JsonProperty] public UIPropertyC<string> UserLogin { get; }
    [JsonProperty] public UIPropertyC<string> UserPassword { get; }
    [JsonProperty] public UIPropertyC<string> MachineKey { get; }

    /// <summary>
    /// The lookaheads require at least one lowercase letter, one uppercase letter, one digit and
    /// one special character. The class after them allows only ASCII letters, digits and the
    /// special set, with a length of 8 to 256. Doubled braces yield the literal quantifier {8,256}.
    /// For example, "Abcdef1!" matches, while "abcdef1!" fails because it has no uppercase letter,
    /// and "Abc1!" fails because it is too short.
    /// </summary>
    public static readonly string passwordPattern
        = $@"^(?:" +
          $@"(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[{passwordSpecialChars}])" +
          $@")" +
          $@"[A-Za-z0-9{passwordSpecialChars}]{{8,256}}" +
          $@"$";
    /// <summary>
    /// Being const, this set is usable in the interpolation above even though it is declared later.
    /// It includes the space and the double quote, and it escapes the hyphen, the brackets and the
    /// backslash for use inside a character class.
    /// </summary>
    private const string passwordSpecialChars = @"@#$%^&*_\-!+=\[\]{}|\\:',.?/`~""(); ";
    /// <summary>
    /// Static readonly fields initialize in textual order, so passwordPattern is already set here.
    /// Each forward slash is escaped and the pattern is wrapped in slashes to form a JavaScript
    /// regex literal.
    /// </summary>
    public static readonly string passwordPatternJS = string.Concat("/", passwordPattern.Replace("/", @"\/"), "/");

    /// <summary>
    /// Regex.IsMatch throws ArgumentNullException for a null password rather than returning false.
    /// </summary>
    public static bool IsValidPassword(string password)
        => Regex.IsMatch(password, passwordPattern);

    //----------------------------------------------------------------------------
    // ctor
    //----------------------------------------------------------------------------

    public UserToken(string? userLogin = null, string? userPassword = null, string? machineKey = null)
    {
        // All three wrappers are created first, and then only the arguments that are not null are
        // written into them.
        UserLogin = new (UID(nameof(UserLogin)));
        UserPassword = new (UID(nameof(UserPassword)));
        MachineKey = new (UID(nameof(MachineKey)));

        if (userLogin != null)
            UserLogin.Set(userLogin, false, true, true);
        if (userPassword != null)
            UserPassword.Set(userPassword, false, true, true);
        if (machineKey != null)
            MachineKey.Set(machineKey, false, true, true);
    }

}

#endregion UserToken


#region Worktype

/// <summary>
/// Work type with an ID, display and short names, a hash, and a derived family name.
/// </summary>
public class Worktype : PropertyChangedBase
{
    //----------------------------------------------------------------------------
    // Backed properties
    //----------------------------------------------------------------------------

    [JsonProperty] public UIPropertyS<Guid> ID { get; }
    [JsonProperty] public UIPropertyC<string> DisplayName { get; }
    [JsonProperty] public UIPropertyC<string> ShortName { get; }
    [JsonIgnore] public readonly UIPropertyC<string> FamilyName;
    [JsonProperty] public UIPropertyC<string> Hash { get; }

    //----------------------------------------------------------------------------
    // ctor
    //----------------------------------------------------------------------------


    public Worktype()
    {
        ID = new(UID(nameof(ID)));
        ShortName = new(UID(nameof(ShortName)));
        DisplayName = new(UID(nameof(DisplayName)));
        // Read-only computed field: ShortName when it has non-whitespace text, otherwise
        // DisplayName. For example, a ShortName of "  " falls back to DisplayName.
        FamilyName = new(UID(nameof(FamilyName)), UIAutoCompute.Get(DisplayName, ShortName, (a, b) => string.IsNullOrWhiteSpace(b) ? a : b), false);
        Hash = new(UID(nameof(Hash)));
    }
}

#endregion Worktype

#region Converters
public static class PortalExtensions
{
    /// <summary>
    /// Maps each listed suite result to the local value of the same name, except BadRequest, which
    /// becomes NotValid. Any value not listed falls through to ServerError.
    /// </summary>
    public static EResult Convert(this SuiteAPIModels.EResult result) => result switch
    {
        SuiteAPIModels.EResult.Success => EResult.Success,
        SuiteAPIModels.EResult.NoLicense => EResult.NoLicense,
        SuiteAPIModels.EResult.LicenseUsed => EResult.LicenseUsed,
        SuiteAPIModels.EResult.LicenseExpired => EResult.LicenseExpired,
        SuiteAPIModels.EResult.IncorrectVersion => EResult.IncorrectVersion,
        SuiteAPIModels.EResult.NoServer => EResult.NoServer,
        SuiteAPIModels.EResult.InvalidPassword => EResult.InvalidPassword,
        SuiteAPIModels.EResult.InvalidLogin => EResult.InvalidLogin,
        SuiteAPIModels.EResult.AccessDenied => EResult.AccessDenied,
        SuiteAPIModels.EResult.NotFound => EResult.NotFound,
        SuiteAPIModels.EResult.AccountError => EResult.AccountError,
        SuiteAPIModels.EResult.BadRequest => EResult.NotValid,
        SuiteAPIModels.EResult.NoConnection => EResult.NoConnection,
        SuiteAPIModels.EResult.ClientError => EResult.ClientError,
        SuiteAPIModels.EResult.ServerError => EResult.ServerError,
        SuiteAPIModels.EResult.DongleAlreadyUsed => EResult.DongleAlreadyUsed,
        SuiteAPIModels.EResult.LicenseAlreadyUsedWithOtherDongle => EResult.LicenseAlreadyUsedWithOtherDongle,
        SuiteAPIModels.EResult.AlreadyActivated => EResult.AlreadyActivated,
        _ => EResult.ServerError
    };
}
#endregion Converters
