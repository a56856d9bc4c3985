/*
 * Holds the portal's record of one app as a set of managed UI properties, each created in the
 * constructor with an identifier built from this instance and the member's name. Most properties
 * carry JsonProperty and go to and from JSON. The parsed Version fields, the picture array and the
 * IsUWPApp and IsAddOn flags are marked JsonIgnore and are derived from other members instead.
 * Version strings are the stored form, and four Version fields are built from them through
 * UIAutoCompute.Get with a local parser, while AppType feeds the two type flags.
 */
namespace Dental.Utils.Portal;

using System;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

public class App : PropertyChangedBase
{
    [JsonProperty]
    public UIPropertyS<Guid> ID { get; }

    [JsonProperty]
    public UIPropertyC<String> Name { get; }

    [JsonProperty]
    public UIPropertyC<String> ArticleNumber { get; }

    /// <summary>
    /// Parsed form of VersionString. It is a public field rather than a getter-only property, and
    /// it is kept out of JSON so only the string round-trips.
    /// </summary>
    [JsonIgnore]
    public UIPropertyC<Version> Version;

    [JsonProperty]
    public UIPropertyS<bool> LicenseNeededForDownload { get; }

    [JsonProperty]
    public UIPropertyC<String> VersionString { get; }

    /// <summary>
    /// Parsed from MinVersionString by the same parser as Version.
    /// </summary>
    [JsonIgnore]
    public UIPropertyC<Version> MinVersion;

    [JsonProperty]
    public UIPropertyC<String> MinVersionString { get; }

    [JsonIgnore]
    public UIPropertyC<Version> LibraryVersion;

    [JsonProperty]
    public UIPropertyC<String> LibraryVersionString { get; }

    [JsonIgnore]
    public UIPropertyC<Version> LibraryMinVersion;

    [JsonProperty]
    public UIPropertyC<String> LibraryMinVersionString { get; }

    [JsonProperty]
    public UIPropertyS<EAppCategory> Category { get; }

    [JsonProperty]
    public UIPropertyS<ENeedLicense> LicenseType { get; }

    [JsonProperty]
    public UIPropertyS<bool> IsFavorite { get; }

    [JsonProperty]
    public UIPropertyC<String> DescriptionShort { get; }

    [JsonProperty]
    public UIPropertyC<String> Description { get; }

    [JsonProperty]
    public UIPropertyN<Guid> IconID { get; }

    [JsonProperty]
    public UIPropertyC<String> DownloadURL { get; }

    [JsonProperty]
    public UIPropertyC<String> LibraryDownloadURL { get; }

    [JsonProperty]
    public UIPropertyC<String> InfoURL { get; }

    [JsonProperty]
    public UIPropertyS<bool> NeedLicense { get; }

    [JsonProperty]
    public UIPropertyS<bool> IsActivated { get; }

    [JsonProperty]
    public UIPropertyS<DateTime> ExpiringDate { get; }

    [JsonProperty]
    public UIPropertyC<String> ModuleKey { get; }

    [JsonProperty]
    public UIPropertyC<String> FileExtension { get; }

    [JsonProperty]
    public UIPropertyC<String> PackageFamily { get; }

    [JsonProperty]
    public UIPropertyC<String> RegistryKey { get; }

    [JsonProperty]
    public UIPropertyC<String> InstallationName { get; }

    [JsonProperty]
    public UIPropertyC<String> MinRegVersion { get; }

    [JsonProperty]
    public UIPropertyC<String> MaxRegVersion { get; }

    [JsonProperty]
    public UIPropertyC<String> StartFile { get; }

    [JsonProperty]
    public UIPropertyS<int> SizeInMB { get; }

    [JsonProperty]
    public UIPropertyC<String> Link { get; }

    [JsonProperty]
    public UIPropertyC<String> ReleaseNotesUrl { get; }

    [JsonProperty]
    public UIPropertyC<String> Languages { get; }

    [JsonProperty]
    public UIPropertyC<String> Publisher { get; }

    [JsonProperty]
    public UIPropertyC<String> MinReqCpu { get; }

    [JsonProperty]
    public UIPropertyC<String> MinReqRam { get; }

    [JsonProperty]
    public UIPropertyC<String> MinReqHdd { get; }

    [JsonProperty]
    public UIPropertyC<String> MinReqInternet { get; }

    [JsonProperty]
    public UIPropertyC<String> MinReqText { get; }

    [JsonProperty]
    public UIPropertyN<Guid> PictureIDa { get; }

    [JsonProperty]
    public UIPropertyN<Guid> PictureIDb { get; }

    [JsonProperty]
    public UIPropertyN<Guid> PictureIDc { get; }

    [JsonProperty]
    public UIPropertyN<Guid> PictureIDd { get; }

    [JsonProperty]
    public UIPropertyN<Guid> PictureIDe { get; }

    [JsonProperty]
    public UIPropertyS<EAppType> AppType { get; }

    /// <summary>
    /// Collects the five optional picture IDs, in order a to e, into a new array on every read, so
    /// entries can be null and changing the array does not touch the properties.
    /// </summary>
    [JsonIgnore]
    public Guid?[] Pictures => new[] { this.PictureIDa.Value, this.PictureIDb.Value, this.PictureIDc.Value, this.PictureIDd.Value, this.PictureIDe.Value };

    /// <summary>
    /// Read-only flag derived from AppType. JsonIgnore keeps it out of JSON, because it is computed
    /// from the serialized AppType.
    /// </summary>
    [JsonIgnore]
    public UIPropertyS<bool> IsUWPApp;

    [JsonIgnore]
    public UIPropertyS<bool> IsAddOn;

    /// <summary>
    /// Builds every managed property, plain ones first and derived ones last. Each
    /// UIAutoCompute.Get call receives a source property that must already be assigned, and calling
    /// it earlier would hand over null.
    /// </summary>
    public App()
    {
        // Each property receives the identifier UID returns for its own member name.
        this.ID = new(this.UID(nameof(this.ID)));
        this.Name = new(this.UID(nameof(this.Name)));
        this.ArticleNumber = new(this.UID(nameof(this.ArticleNumber)));
        this.Category = new(this.UID(nameof(this.Category)));
        this.LicenseType = new(this.UID(nameof(this.LicenseType)));
        this.IsFavorite = new(this.UID(nameof(this.IsFavorite)));
        this.LicenseNeededForDownload = new(this.UID(nameof(this.LicenseNeededForDownload)));
        this.DescriptionShort = new(this.UID(nameof(this.DescriptionShort)));
        this.Description = new(this.UID(nameof(this.Description)));
        this.VersionString = new(this.UID(nameof(this.VersionString)));
        this.MinVersionString = new(this.UID(nameof(this.MinVersionString)));
        // nameof without this yields the same text, LibraryVersionString, as the qualified form
        // used on the other lines.
        this.LibraryVersionString = new(this.UID(nameof(LibraryVersionString)));
        this.LibraryMinVersionString = new(this.UID(nameof(LibraryMinVersionString)));
        this.IconID = new(this.UID(nameof(this.IconID)));
        this.DownloadURL = new(this.UID(nameof(this.DownloadURL)));
        this.LibraryDownloadURL = new(this.UID(nameof(this.LibraryDownloadURL)));
        this.InfoURL = new(this.UID(nameof(this.InfoURL)));
        this.NeedLicense = new(this.UID(nameof(this.NeedLicense)));
        this.IsActivated = new(this.UID(nameof(this.IsActivated)));
        this.ExpiringDate = new(this.UID(nameof(this.ExpiringDate)));
        this.ModuleKey = new(this.UID(nameof(this.ModuleKey)));
        this.FileExtension = new(this.UID(nameof(this.FileExtension)));
        this.PackageFamily = new(this.UID(nameof(this.PackageFamily)));
        this.RegistryKey = new(this.UID(nameof(this.RegistryKey)));
        this.InstallationName = new(this.UID(nameof(this.InstallationName)));
        this.MinRegVersion = new(this.UID(nameof(this.MinRegVersion)));
        this.MaxRegVersion = new(this.UID(nameof(this.MaxRegVersion)));
        this.StartFile = new(this.UID(nameof(this.StartFile)));
        this.Link = new(this.UID(nameof(this.Link)));
        this.ReleaseNotesUrl = new(this.UID(nameof(this.ReleaseNotesUrl)));
        this.Languages = new(this.UID(nameof(this.Languages)));
        this.Publisher = new(this.UID(nameof(this.Publisher)));
        this.MinReqCpu = new(this.UID(nameof(this.MinReqCpu)));
        this.MinReqRam = new(this.UID(nameof(this.MinReqRam)));
        this.MinReqHdd = new(this.UID(nameof(this.MinReqHdd)));
        this.MinReqInternet = new(this.UID(nameof(this.MinReqInternet)));
        this.MinReqText = new(this.UID(nameof(this.MinReqText)));
        this.PictureIDa = new(this.UID(nameof(this.PictureIDa)));
        this.PictureIDb = new(this.UID(nameof(this.PictureIDb)));
        this.PictureIDc = new(this.UID(nameof(this.PictureIDc)));
        this.PictureIDd = new(this.UID(nameof(this.PictureIDd)));
        this.PictureIDe = new(this.UID(nameof(this.PictureIDe)));
        this.SizeInMB = new(this.UID(nameof(this.SizeInMB)));
        this.AppType = new(this.UID(nameof(this.AppType)));
        // AppType is assigned above, so it is non-null here. The predicate compares with
        // EAppType.UWP, so IsUWPApp is true only for that value.
        this.IsUWPApp = new(this.UID(nameof(this.IsUWPApp)), UIAutoCompute.Get<bool, EAppType>(this.AppType, t => t.Equals(EAppType.UWP)));
        // Same pattern as IsUWPApp, testing for EAppType.AddOn. By these two predicates, an app
        // whose type is UWP is never an add-on.
        this.IsAddOn = new(this.UID(nameof(this.IsAddOn)), UIAutoCompute.Get<bool, EAppType>(this.AppType, t => t.Equals(EAppType.AddOn)));

        // Shared parser for the four version strings. Version.TryParse leaves result null when
        // parsing fails, so "2.1.0" gives version 2.1.0, while "2", an empty string, null or "abc"
        // give null instead of throwing.
        Version? ComputeVersion(String version)
        {
            System.Version.TryParse(version, out var result);
            return result;
        }

        // The Version fields are derived from the string properties, which are the ones stored in
        // JSON. The pairs are Version with VersionString, MinVersion with MinVersionString, and
        // the two Library fields with their matching strings.
        this.Version = new(this.UID(nameof(this.Version)), UIAutoCompute.Get(this.VersionString, ComputeVersion));
        this.MinVersion = new(this.UID(nameof(this.MinVersion)), UIAutoCompute.Get(this.MinVersionString, ComputeVersion));
        this.LibraryVersion = new(this.UID(nameof(this.LibraryVersion)), UIAutoCompute.Get(this.LibraryVersionString, ComputeVersion));
        this.LibraryMinVersion = new(this.UID(nameof(this.LibraryMinVersion)), UIAutoCompute.Get(this.LibraryMinVersionString, ComputeVersion));
    }
}
