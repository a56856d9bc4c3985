/*
 * Holds the metadata of one package as managed UI properties, each created once in the constructor
 * with an identifier from UID and written to JSON through JsonProperty. Modes keeps the supported
 * modes as one semicolon-separated string, and SupportedModes splits and joins that string on each
 * access. Filename, SupportedModes, Latest and MangledName are JsonIgnore, so they never appear in
 * the serialized form. MangledName combines a brand configuration flag, the mode list and the
 * RemoteCacheDataService singleton to decide whether DisplayName is passed through that service's
 * Mangle.
 */
using Dental.Utils.BrandManagement;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Dental.Utils.Portal;

public class LPLHeader : MVVM.PropertyChangedBase, ILPLPackage
{
    [JsonProperty]
    public UIPropertyC<Version> Version { get; }

    [JsonProperty]
    public UIPropertyC<string> DisplayName { get; }

    [JsonProperty]
    public UIPropertyC<string> Type { get; }

    [JsonProperty]
    public UIPropertyC<string> Modes { get; }

    [JsonProperty]
    public UIPropertyS<bool> Signed { get; }

    [JsonProperty]
    public UIPropertyC<string> Entities { get; }

    [JsonProperty]
    public UIPropertyC<string> LicensedModuleName { get; }

    [JsonProperty]
    public UIPropertyS<long> ContentSize { get; }

    [JsonProperty]
    public UIPropertyS<bool> Legacy { get; }

    /// <summary>
    /// All properties are get-only, so these assignments are the only place their instances are
    /// created.
    /// </summary>
    public LPLHeader()
    {
        Version = new UIPropertyC<Version>(UID(nameof(Version)));
        DisplayName = new UIPropertyC<string>(UID(nameof(DisplayName)));
        Type = new UIPropertyC<string>(UID(nameof(Type)));
        Modes = new UIPropertyC<string>(UID(nameof(Modes)));
        Signed = new UIPropertyS<bool>(UID(nameof(Signed)));
        Entities = new UIPropertyC<string>(UID(nameof(Entities)));
        LicensedModuleName = new UIPropertyC<string>(UID(nameof(LicensedModuleName)));
        ContentSize = new UIPropertyS<long>(UID(nameof(ContentSize)));
        Legacy = new UIPropertyS<bool>(UID(nameof(Legacy)));
    }

    /// <summary>
    /// Rebuilt on every read, so a DisplayName of "Crown" gives "Crown.ziplib".
    /// </summary>
    [JsonIgnore]
    public string Filename => $"{DisplayName.Value}.ziplib";

    [JsonIgnore]
    public string[] SupportedModes
    {
        get
        {
            // Null, empty or whitespace-only Modes yields an empty array. Split keeps empty
            // entries, so "A;;B" gives three items.
            if (!string.IsNullOrWhiteSpace(Modes.Value))
            {
                return Modes.Value.Split(';');
            }
            else
            {
                return [];
            }
        }
        // An empty array stores an empty string rather than null, and ["A","B"] stores "A;B".
        set => Modes.Value = value.Length == 0 ? string.Empty : string.Join(";", value);
    }

    /// <summary>
    /// Joins name and version, so "Crown" and 1.2 give "Crown (1.2)".
    /// </summary>
    public string GetDisplayName() => $"{DisplayName.Value} ({Version.Value})";

    /// <summary>
    /// A plain auto-property, so changing it raises no change notification.
    /// </summary>
    [JsonIgnore]
    public bool Latest { get; set; }

    [JsonIgnore]
    public string MangledName
    {
        get
        {
            string mangledName = DisplayName.Value;
            // The name is mangled only when the brand flag is on and a supported mode equals "PRS"
            // ignoring case. Otherwise DisplayName.Value is returned unchanged.
            if (BrandConfig.GetBrandConfigBooleanValue("Feature_NameMangling"))
            {
                if (SupportedModes.Any(m => string.Equals(m, "PRS", StringComparison.OrdinalIgnoreCase)))
                {
                    mangledName = RemoteCacheDataService.Instance.Mangle(mangledName);
                }
            }
            return mangledName;
        }
    }
}
