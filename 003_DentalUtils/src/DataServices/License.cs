/*
 * Represents one module's license as observable properties. The server-supplied fields are module
 * key, versions, links, demo flag, license type, licensed-until and grace-period dates, key part
 * and encryption key. They are filled from a DTO or by one of two factory methods. The evaluated
 * fields ActualLicense, UntilUTC, ServerResult and RemainingDays are left for the license service
 * to set. The UntilDate, StateName and KeyPreview display texts are computed from
 * LicensedUntilUTC, LicenseType and KeyPart.
 */
using Dental.Utils.Core;
using Dental.Utils.License;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Portal;
using System.Diagnostics;
using System.Globalization;

namespace Dental.Utils.DataServices;

[DebuggerDisplay("{ModuleKey.Value}: {LicenseType.Value} - until: {LicensedUntilUTC.Value}, grace-period: {GracePeriodEndUTC.Value} -> {ActualLicense.Value} until {UntilUTC.Value}")]
public class License : PropertyChangedBase
{
    /// <summary>
    /// Every property is created here before any Set call, which is why the DTO constructor chains
    /// to this one with ": this()".
    /// </summary>
    public License()
    {
        ModuleKey = new UIPropertyC<string>(UID(nameof(ModuleKey)), null, false);
        ModuleName = new UIPropertyC<string>(UID(nameof(ModuleName)), null, false);
        LatestVersion = new UIPropertyC<Version>(UID(nameof(LatestVersion)), null, false);
        MinVersion = new UIPropertyC<Version>(UID(nameof(MinVersion)), null, false);
        DownloadURI = new UIPropertyC<string>(UID(nameof(DownloadURI)), null, false);
        MoreInformationURI = new UIPropertyC<string>(UID(nameof(MoreInformationURI)), null, false);
        AllowDemo = new UIPropertyS<bool>(UID(nameof(AllowDemo)), null);
        LicenseType = new UIPropertyS<ELicenseType>(UID(nameof(LicenseType)), null);
        LicensedUntilUTC = new UIPropertyN<DateTime>(UID(nameof(LicensedUntilUTC)), null);
        GracePeriodEndUTC = new UIPropertyN<DateTime>(UID(nameof(GracePeriodEndUTC)), null);
        KeyPart = new UIPropertyC<string>(UID(nameof(KeyPart)), null, false);
        PrivateEncryptionKey = new UIPropertyC<string>(UID(nameof(PrivateEncryptionKey)), null, false);
        ActualLicense = new UIPropertyS<ELicense>(UID(nameof(ActualLicense)), new UIPropertyCA<ELicense>((n, _) => n, ELicense.Undefined, null, null));
        UntilUTC = new UIPropertyN<DateTime>(UID(nameof(UntilUTC)), null);
        ServerResult = new UIPropertyS<EResult>(UID(nameof(ServerResult)), null);
        RemainingDays = new UIPropertyS<int>(UID(nameof(RemainingDays)), null);

        // Formats the licensed-until date as a short date in the current culture; a null date
        // yields a null text.
        UntilDate = new UIPropertyC<string>(UID(nameof(UntilDate)), UIAutoCompute.Get<string, DateTime?>(LicensedUntilUTC, d => d?.ToString("d", CultureInfo.CurrentCulture)), false);
        // Builds the resource key from the license type, so Trial looks up "License_Trial".
        StateName = new UIPropertyC<string>(UID(nameof(StateName)), UIAutoCompute.Get<string, ELicenseType>(LicenseType, l => Resources.GetString($"License_{l}")), false);

        // Joins the module key and the upper-cased key part, so module "abc" with key part "x1y2"
        // gives "abc-X1Y2"; an empty key part gives an empty string. Only KeyPart is given as the
        // source, and ModuleKey is read whenever the value is computed.
        KeyPreview = new UIPropertyC<string>(UID(nameof(KeyPreview)), UIAutoCompute.Get<string, string>(KeyPart, k => string.IsNullOrEmpty(k) ? string.Empty : ModuleKey.Value + "-" + k.ToUpperInvariant()), false);

        // True only while KeyPart is non-empty, and passed to CopyKeyPart so the command follows
        // it.
        var canCopy = new Property<bool>(AutoCompute.Get<bool, string>(KeyPart, kp => !string.IsNullOrEmpty(kp)));
        // Copies the combined key preview rather than the raw key part, falling back to an empty
        // string when the preview is null.
        CopyKeyPart = new RelayCommand(RCCA(nameof(CopyKeyPart), false, false, false, false), new RelayCommand.CA(true, canCopy), () =>
        {
            (KeyPreview.Value ?? string.Empty).CopyToClipboard();
        });
    }

    /// <summary>
    /// Copies the DTO's fields one by one; the evaluated fields stay unset until the service runs
    /// its check.
    /// </summary>
    public License(Dental.Utils.SuiteAPI.Models.LicenseV2 dto)
        : this()
    {
        ModuleKey.Set(dto.ModuleKey);
        // Without a module name from the server, the display name of the EAppMode parsed from the
        // module key is used, and a null key falls back to AllModes.
        if (string.IsNullOrWhiteSpace(dto.ModuleName))
            ModuleName.Set((ModuleKey.Value?.AsEnum<EAppMode>() ?? EAppMode.AllModes).GetDisplayName());
        else ModuleName.Set(dto.ModuleName);
        DownloadURI.Set(dto.DownloadURI);
        MoreInformationURI.Set(dto.MoreInformationURI);
        AllowDemo.Set(dto.AllowDemo);
        KeyPart.Set(dto.KeyPart);
        PrivateEncryptionKey.Set(dto.PrivateEncryptionKey);
        LatestVersion.Set(dto.LatestVersion);
        MinVersion.Set(dto.MinVersion);
        LicenseType.Set(dto.LicenseType);
        LicensedUntilUTC.Set(dto.LicensedUntilUTC);
        GracePeriodEndUTC.Set(dto.GracePeriodEndUTC);
    }

    public UIPropertyC<string> ModuleKey { get; }
    public UIPropertyC<string> ModuleName { get; }
    public UIPropertyC<Version> LatestVersion { get; }
    public UIPropertyC<Version> MinVersion { get; }
    public UIPropertyC<string> DownloadURI { get; }
    public UIPropertyC<string> MoreInformationURI { get; }
    public UIPropertyS<bool> AllowDemo { get; }

    public UIPropertyS<ELicenseType> LicenseType { get; }
    public UIPropertyN<DateTime> LicensedUntilUTC { get; }
    public UIPropertyN<DateTime> GracePeriodEndUTC { get; }
    public UIPropertyC<string> KeyPart { get; }
    public UIPropertyC<string> PrivateEncryptionKey { get; }
    public UIPropertyS<ELicense> ActualLicense { get; }
    public UIPropertyN<DateTime> UntilUTC { get; }
    public UIPropertyS<EResult> ServerResult { get; }
    public UIPropertyS<int> RemainingDays { get; }

    public UIPropertyC<string> UntilDate { get; }
    public UIPropertyC<string> StateName { get; }

    public UIPropertyC<string> KeyPreview { get; }
    public IRelayCommand CopyKeyPart { get; }

    /// <summary>
    /// Placeholder for a module with no license record: type None, no dates, no encryption key,
    /// both versions equal to the running app version and ActualLicense Undefined.
    /// </summary>
    public static License EmptyLicense(string m)
    {
        var l = new License();
        l.ModuleKey.Set(m);
        l.DownloadURI.Set(string.Empty);
        l.MoreInformationURI.Set(string.Empty);
        l.AllowDemo.Set(false);
        l.LatestVersion.Set(Resources.AppVersion);
        l.MinVersion.Set(Resources.AppVersion);
        l.LicenseType.Set(ELicenseType.None);
        l.LicensedUntilUTC.Set(null);
        l.GracePeriodEndUTC.Set(null);
        l.PrivateEncryptionKey.Set(null);
        l.ActualLicense.Set(ELicense.Undefined);
        return l;
    }
    /// <summary>
    /// Full license with demo allowed, licensed for 150 days and with its grace period ending 180
    /// days from now. Created at day 0, it gives LicensedUntilUTC at day 150 and GracePeriodEndUTC
    /// at day 180.
    /// </summary>
    public static License FakeLicense(string m, string encKey = null)
    {
        var l = new License();
        l.ModuleKey.Set(m);
        l.DownloadURI.Set(string.Empty);
        l.MoreInformationURI.Set(string.Empty);
        l.AllowDemo.Set(true);
        l.LatestVersion.Set(Resources.AppVersion);
        l.MinVersion.Set(Resources.AppVersion);
        l.LicenseType.Set(ELicenseType.Full);
        l.LicensedUntilUTC.Set(DateTime.UtcNow.Add(new TimeSpan(150, 0, 0, 0)));
        l.GracePeriodEndUTC.Set(DateTime.UtcNow.Add(new TimeSpan(180, 0, 0, 0)));
        l.PrivateEncryptionKey.Set(encKey);
        return l;
    }
}
