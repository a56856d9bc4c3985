/*
 * Holds a portal group's settings as managed UI properties that serialize to JSON by opt-in,
 * together with a list of worktypes and a map of delivery-date statuses per order type. The
 * constructor creates every property up front, each tagged with UID of its own name, so bindings
 * and the JSON reader find an existing instance to fill. Picture is the only computed member: it
 * follows PictureID through an auto-compute binding and is kept out of JSON. Colors are stored as
 * integers and exchanged as hex strings. The setters parse "#RRGGBB" or "#AARRGGBB" through
 * ARGB2Int, and the getters format through Int2RGB, falling back to a fixed default when the value
 * is unset.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;

namespace Dental.Utils.Portal
{
    /// <summary>
    /// Opt-in serialization means only members marked JsonProperty reach JSON. IsDeleted and the
    /// color getters and setters hold no state of their own, and Picture is excluded explicitly
    /// because it is recomputed from PictureID.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Group : PropertyChangedBase, IDifferential
    {
        #region Methods

        /// <summary>
        /// Reports the Deleted flag by reading its current value directly.
        /// </summary>
        public bool IsDeleted()
        {
            return Deleted.Value;
        }

        #endregion
        
        /// <summary>
        /// Created inline, so it exists before the constructor body runs; having no setter, it can
        /// only be filled in place, whether by callers or when JSON is read into an existing Group.
        /// </summary>
        [JsonProperty] public CompatibleObservableCollection<Worktype> WorktypeList { get; } = new();
        /// <summary>
        /// Every property must be created here because all of them are get-only: a property left
        /// null would break bindings and could not be filled when JSON is read into this instance.
        /// Each receives UID of its own name, so renaming a property changes the identifier it is
        /// created with.
        /// </summary>
        public Group()
        {
            Deleted = new(UID(nameof(Deleted)));
            ID = new(UID(nameof(ID)));
            NickName = new(UID(nameof(NickName)));
            DisplayName = new(UID(nameof(DisplayName)));
            Email = new(UID(nameof(Email)));
            Address = new(UID(nameof(Address)));
            Info = new(UID(nameof(Info)));
            HomePage = new(UID(nameof(HomePage)));
            GroupFolder = new(UID(nameof(GroupFolder)));
            PrintOutFolder = new(UID(nameof(PrintOutFolder)));
            PictureLink = new(UID(nameof(PictureLink)));
            AcceptData = new(UID(nameof(AcceptData)));
            Font = new(UID(nameof(Font)));
            FontSize = new(UID(nameof(FontSize)));
            PictureID = new(UID(nameof(PictureID)));
            LogoSmallID = new(UID(nameof(LogoSmallID)));
            LogoBigID = new(UID(nameof(LogoBigID)));
            BackgroundImageID = new(UID(nameof(BackgroundImageID)));
            SignatureImageID = new(UID(nameof(SignatureImageID)));
            AddonImagesBaseURL = new(UID(nameof(AddonImagesBaseURL)));
            // Picture is built after PictureID because its auto-compute reads the PictureID
            // instance; moving this line above PictureID would hand the binding a null source. The
            // function maps the current PictureID, which may be null, to a URI through PictureUri
            // with the argument 256.
            Picture = new(UID(nameof(Picture)), UIAutoCompute.Get<Uri, Guid?>(PictureID, pictureID => PortalServices.Instance.PictureUri(pictureID, 256)));
            Color = new(UID(nameof(Color)));
            FontColor = new(UID(nameof(FontColor)));
            FontColor2 = new(UID(nameof(FontColor2)));
            IsAdmin = new(UID(nameof(IsAdmin)));
            ErpType = new(UID(nameof(ErpType)));
            ErpLink = new(UID(nameof(ErpLink)));
            ErpAuth = new(UID(nameof(ErpAuth)));
            ErpLastSync = new(UID(nameof(ErpLastSync)));
            OrderingWithoutPrices = new(UID(nameof(OrderingWithoutPrices)));
            NotifyOrderReceived = new(UID(nameof(NotifyOrderReceived)));
            CreateMissingScreenshots = new(UID(nameof(CreateMissingScreenshots)));
            FourEyeQualityCheck = new(UID(nameof(FourEyeQualityCheck)));
            DeliveryByOtherGroup = new(UID(nameof(DeliveryByOtherGroup)));
            HasPickupService = new(UID(nameof(HasPickupService)));
            AutoOrderForwardData = new(UID(nameof(AutoOrderForwardData)));
            HasAutoCleanUpOfStorageSpace = new(UID(nameof(HasAutoCleanUpOfStorageSpace)));
            DeleteCompletedOrderAfterDays = new(UID(nameof(DeleteCompletedOrderAfterDays)));
            DeliveryDateTimeSetting = new(UID(nameof(DeliveryDateTimeSetting)));
            // A plain Dictionary rather than a managed property, so it gets no UID; it holds at
            // most one status Guid per order type and is filled in place, since the property has
            // no setter.
            DeliveryDateStatusSettings = new();
            AllowCustomerDoC = new(UID(nameof(AllowCustomerDoC)));
            AllowCustomerQualityPrintouts = new(UID(nameof(AllowCustomerQualityPrintouts)));
            GroupLicenseIsValid = new(UID(nameof(GroupLicenseIsValid)));
            GroupLicenseValidUntil = new(UID(nameof(GroupLicenseValidUntil)));
            ServiceLicenseIsValid = new(UID(nameof(ServiceLicenseIsValid)));
            ServiceLicenseValidUntil = new(UID(nameof(ServiceLicenseValidUntil)));
            ErpUsername = new(UID(nameof(ErpUsername)));
            ErpPassword = new(UID(nameof(ErpPassword)));
            HasErpPassword = new(UID(nameof(HasErpPassword)));
            TermsAndConditionsLink = new(UID(nameof(TermsAndConditionsLink)));
            TermsOfCancelationLink = new(UID(nameof(TermsOfCancelationLink)));
            WebWorktypeDefinitionID = new(UID(nameof(WebWorktypeDefinitionID)));
            WebWorktypeDefinitionName = new(UID(nameof(WebWorktypeDefinitionName)));
            ImplantLibraryID = new(UID(nameof(ImplantLibraryID)));
        }
        
        /// <summary>
        /// Parses a hex color string into an integer in ARGB layout, returning null rather than
        /// throwing for null input or a wrong length. Example: "#00A1E0" loses the "#", is padded
        /// to "FF00A1E0" and handed to AsHexInt; "#ABC" has three digits and yields null.
        /// </summary>
        public static int? ARGB2Int(string? argb)
        {
            if (argb == null) return null;
            // Only one leading "#" is removed, so "##00A1E0" keeps a "#" and is seven characters
            // long, which falls through to null.
            if (argb.StartsWith("#")) argb = argb.Substring(1);
            // A six-digit RGB value gets "FF" prepended as its alpha byte, making it fully opaque
            // and eight digits long so the next check accepts it.
            if (argb.Length == 6) argb = "FF" + argb;
            // Any length other than eight, including an empty string, ends in null; whether the
            // digits are valid hex is left to AsHexInt.
            if (argb.Length == 8) return Conversions.AsHexInt(argb);
            return null;
        }

        /// <summary>
        /// Formats an integer as "#RRGGBB", dropping the alpha byte. Example: 0x00A1E0 prints as
        /// "0000A1E0" with X8, the first two digits are cut, giving "#00A1E0". Negative values work
        /// too, since X8 prints the two's-complement bits, so an int holding 0xFF00A1E0 also gives
        /// "#00A1E0".
        /// </summary>
        public static string Int2RGB(int color)
        {
            // Because the alpha digits are discarded, a color set as "#80112233" reads back as
            // "#112233".
            return "#" + color.ToString("X8").Substring(2);
        }

        /// <summary>
        /// ZuweisungStatus
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> Deleted { get; }

        /// <summary>
        /// GroupGuid
        /// </summary>
        [JsonProperty] public UIPropertyS<Guid> ID { get; }

        /// <summary>
        /// GroupNickName
        /// </summary>
        [JsonProperty] public UIPropertyC<string> NickName { get; }

        /// <summary>
        /// GroupName
        /// </summary>
        [JsonProperty] public UIPropertyC<string> DisplayName { get; }

        /// <summary>
        /// EmailInformation
        /// </summary>
        [JsonProperty] public UIPropertyC<string> Email { get; }

        [JsonProperty] public UIPropertyC<Address> Address { get; }

        /// <summary>
        /// GroupInformation
        /// </summary>
        [JsonProperty] public UIPropertyC<string> Info { get; }

        /// <summary>
        /// GroupHomePageLink
        /// </summary>
        [JsonProperty] public UIPropertyC<string> HomePage { get; }

        /// <summary>
        /// GroupFolder
        /// </summary>
        [JsonProperty] public UIPropertyC<string> GroupFolder { get; }
        
        /// <summary>
        /// PrintOutFolder
        /// </summary>
        [JsonProperty] public UIPropertyC<string> PrintOutFolder { get; }

        /// <summary>
        /// GroupPictureLink
        /// </summary>
        [JsonProperty] public UIPropertyC<string> PictureLink { get; }

        /// <summary>
        /// AcceptDataFromOtherGroup
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> AcceptData { get; }

        /// <summary>
        /// OrderingWithoutPrices
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> OrderingWithoutPrices { get; }

        /// <summary>
        /// UIFont
        /// </summary>
        [JsonProperty] public UIPropertyC<string> Font { get; }

        /// <summary>
        /// UIFontSize
        /// </summary>
        [JsonProperty] public UIPropertyN<int> FontSize { get; }

        /// <summary>
        /// UIColor
        /// </summary>
        [JsonProperty] public UIPropertyN<int> Color { get; }

        /// <summary>
        /// UIFontColor
        /// </summary>
        [JsonProperty] public UIPropertyN<int> FontColor { get; }

        /// <summary>
        /// UIFontColor2
        /// </summary>
        [JsonProperty] public UIPropertyN<int> FontColor2 { get; }

        /// <summary>
        /// Color
        /// </summary>
        public void SetColor(string value) => WriteRGB(value, Color);

        /// <summary>
        /// Color
        /// </summary>
        public string GetColor() => ReadRGB(Color, "00A1E0");

        /// <summary>
        /// FontColor
        /// </summary>
        public void SetFontColor(string value) => WriteRGB(value, FontColor);

        /// <summary>
        /// FontColor
        /// </summary>
        public string GetFontColor() => ReadRGB(FontColor, "000000");

        /// <summary>
        /// SetFontColor2
        /// </summary>
        public void SetFontColor2(string value) => WriteRGB(value, FontColor2);

        /// <summary>
        /// FontColor2
        /// </summary>
        public string GetFontColor2() => ReadRGB(FontColor2, "FFFFFF");

        #region helpers

        /// <summary>
        /// Formats a nullable color property for display: an unset value yields the given default
        /// with a "#" added, so GetColor with Color unset returns "#00A1E0".
        /// </summary>
        private static string ReadRGB(UIPropertyN<int> src, string defaultC)
        {
            // Value is a nullable int here. The default strings are stored without "#", so the
            // prefix is added only on this branch, while Int2RGB adds its own.
            var r = src.Value;
            return r is null ? "#" + defaultC : Int2RGB(r.Value);
        }

        /// <summary>
        /// Parses and stores a color string. Null or malformed input is ignored silently and leaves
        /// the previous value in place, so a setter can never clear a color back to unset.
        /// </summary>
        private static void WriteRGB(string? value, UIPropertyN<int> dst)
        {
            var n = ARGB2Int(value);
            if (n is not null) dst.Set(n);
        }

        #endregion

        /// <summary>
        /// PictureID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> PictureID { get; }

        /// <summary>
        /// Picture
        /// </summary>
        [JsonIgnore] public UIPropertyC<Uri?> Picture { get; }

        /// <summary>
        /// LogoSmallID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> LogoSmallID { get; }

        /// <summary>
        /// LogoBigID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> LogoBigID { get; }

        /// <summary>
        /// BackgroundImageID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> BackgroundImageID { get; }

        /// <summary>
        /// SignatureImageID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> SignatureImageID { get; }

        /// <summary>
        /// AddonImagesBaseURL
        /// </summary>
        [JsonProperty] public UIPropertyC<string> AddonImagesBaseURL { get; }

        /// <summary>
        /// IsAdmin
        /// </summary>
        [JsonProperty] public UIPropertyN<bool> IsAdmin { get; }

        /// <summary>
        /// ErpType
        /// </summary>
        [JsonProperty] public UIPropertyN<EErpSyncType> ErpType { get; }

        /// <summary>
        /// AccountingSoftwareLink
        /// </summary>
        [JsonProperty] public UIPropertyC<string> ErpLink { get; }

        /// <summary>
        /// AccountingSoftwareAuth
        /// </summary>
        [JsonProperty] public UIPropertyC<string> ErpAuth { get; }

        /// <summary>
        /// LastAccountingSoftwareSync
        /// </summary>
        [JsonProperty] public UIPropertyN<DateTime> ErpLastSync { get; }

        /// <summary>
        /// NotifyOrderReceived
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> NotifyOrderReceived { get; }

        /// <summary>
        /// CreateMissingScreenshots
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> CreateMissingScreenshots { get; }

        /// <summary>
        /// FourEyeQualityCheck
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> FourEyeQualityCheck { get; }

        /// <summary>
        /// DeliveryByOtherGroup
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> DeliveryByOtherGroup { get; }

        /// <summary>
        /// DeliveryDateSetting
        /// </summary>
        [JsonProperty] public UIPropertyS<TimeSpan> DeliveryDateTimeSetting { get; }

        /// <summary>
        /// DeliveryDateSettingBase
        /// </summary>
        [JsonProperty] public Dictionary<EProjectOrderType, Guid> DeliveryDateStatusSettings { get; }

        /// <summary>
        /// HasAutoCleanUpOfStorageSpace
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> HasAutoCleanUpOfStorageSpace { get; }

        /// <summary>
        /// DeleteCompletedOrderAfterDays
        /// </summary>
        [JsonProperty] public UIPropertyS<int> DeleteCompletedOrderAfterDays { get; }

        /// <summary>
        /// HasPickupService
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> HasPickupService { get; }

        /// <summary>
        /// AutoOrderForwardData
        /// </summary>
        [JsonProperty] public UIPropertyC<AutoOrderForward> AutoOrderForwardData { get; }

        /// <summary>
        /// AllowCustomerDoC
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> AllowCustomerDoC { get; }

        /// <summary>
        /// AllowCustomerQualityPrintouts
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> AllowCustomerQualityPrintouts { get; }

        /// <summary>
        /// GroupLicenseIsValid
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> GroupLicenseIsValid { get; }

        /// <summary>
        /// GroupLicenseValidUntil
        /// </summary>
        [JsonProperty] public UIPropertyS<DateTime> GroupLicenseValidUntil { get; }

        /// <summary>
        /// ServiceLicenseIsValid
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> ServiceLicenseIsValid { get; }

        /// <summary>
        /// ServiceLicenseValidUntil
        /// </summary>
        [JsonProperty] public UIPropertyS<DateTime> ServiceLicenseValidUntil { get; }

        /// <summary>
        /// ErpUsername
        /// </summary>
        [JsonProperty] public UIPropertyC<string> ErpUsername { get; }

        /// <summary>
        /// ErpPassword
        /// </summary>
        [JsonProperty] public UIPropertyC<string> ErpPassword { get; }

        /// <summary>
        /// HasErpPassword
        /// </summary>
        [JsonProperty] public UIPropertyS<bool> HasErpPassword { get; }

        /// <summary>
        /// TermsAndConditionsLink
        /// </summary>
        [JsonProperty] public UIPropertyC<string> TermsAndConditionsLink { get; }

        /// <summary>
        /// TermsOfCancelationLink
        /// </summary>
        [JsonProperty] public UIPropertyC<string> TermsOfCancelationLink { get; }

        /// <summary>
        /// WebWorktypeDefinitionID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> WebWorktypeDefinitionID { get; }

        /// <summary>
        /// ImplantLibraryID
        /// </summary>
        [JsonProperty] public UIPropertyN<Guid> ImplantLibraryID { get; }

        /// <summary>
        /// WebWorktypeDefinitionName
        /// </summary>
        [JsonProperty] public UIPropertyC<string> WebWorktypeDefinitionName { get; }
    }
}
