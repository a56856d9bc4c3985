/*
 * Describes one licensable module as a synchronized key/value pair, holding its plugins in
 * SubModules and UI-bound URI and date-limit properties. The module's own short and display names
 * also serve as ModuleShortName and ModuleDisplayName. Plugins built with this module as their
 * parent copy those names from it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Dental.CAD.Logic;
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.Pairs;
using Microsoft.UI.Xaml.Media;

namespace Dental.CAD.Logic.ModulesPlugins;

[DebuggerDisplay("{ShortName}: {DisplayName} - until: {DateLimitation.Value}")]
public class ModuleActivation : SyncCKeySyncCValuePair<string, string>, IActivation
{
    public ModuleActivation(string key, string value, bool canLicense, string displayName, string shortName, bool cannotBeOpened)
        : base(key, value)
    {
        SubModules = new ObservableCollection<PluginActivation>();
        CanLicenseItself = canLicense;
        URI = new UIPropertyC<System.Uri?>(UID(nameof(URI)));
        DateLimitation = new UIPropertyC<string?>(UID(nameof(DateLimitation)));
        DisplayName = displayName;
        ShortName = ModuleShortName = shortName;
        CannotBeOpened = cannotBeOpened;
        ModuleDisplayName = displayName;
    }

    /// <summary>
    /// Plugins listed here feed CanLicense and the wrapped sub-entries used for licensing.
    /// </summary>
    public readonly ObservableCollection<PluginActivation> SubModules;
    public bool CanLicenseItself { get; }
    /// <summary>
    /// Evaluated on every read. With no plugins it equals CanLicenseItself, and otherwise a single
    /// licensable plugin makes it true.
    /// </summary>
    public bool CanLicense => CanLicenseItself || SubModules.Any(sm => sm.CanLicense);
    
    public UIPropertyC<System.Uri?> URI { get; }
    public UIPropertyC<string?> DateLimitation { get; }
    public string DisplayName { get; }
    public string ModuleShortName { get; }
    public bool CannotBeOpened { get; }
    public string ModuleDisplayName { get; }
    public string ShortName { get; }
}
