/*
 * Describes one licensable plugin under a module as a synchronized key/value pair. Its key doubles
 * as ShortName. The module short and display names are read from the parent once, at construction.
 */
using System;
using System.Diagnostics;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.Pairs;

namespace Dental.CAD.Logic.ModulesPlugins;

[DebuggerDisplay("{ModuleShortName}/{ShortName}: {ModuleDisplayName}/{DisplayName} - until: {DateLimitation.Value}")]
public class PluginActivation : SyncCKeySyncCValuePair<string, string>, IActivation
{
    public PluginActivation(string key, string value, bool canLicense, string displayName, bool cannotBeOpened, IActivation parent)
        : base(key, value)
    {
        // A fixed flag here, unlike the module's CanLicense, which is recomputed from its plugins.
        CanLicense = canLicense;
        URI = new UIPropertyC<Uri?>(UID(nameof(URI)));
        DateLimitation = new UIPropertyC<string?>(UID(nameof(DateLimitation)));
        DisplayName = displayName;
        ShortName = key;
        ModuleShortName = parent.ModuleShortName;
        CannotBeOpened = cannotBeOpened;
        ModuleDisplayName = parent.ModuleDisplayName;
    }

    public bool CanLicense { get; }
    public UIPropertyC<Uri?> URI { get; }
    public UIPropertyC<string?> DateLimitation { get; }
    public string DisplayName { get; }
    public string ModuleShortName { get; }
    public bool CannotBeOpened { get; }
    public string ModuleDisplayName { get; }
    public string ShortName { get; }
}
