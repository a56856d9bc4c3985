using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.XMLUtils.ConstructionInfo;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;

namespace Dental.CAD.Logic.PrSt;

/// <summary>
/// Callbacks, filters and triggers the constructor hands to its properties and collections.
/// </summary>
public partial class PrintStudioCore
{
    /// <summary>
    /// Setup of a newly set output mesh renderer: it is tagged as the output mesh and drawn.
    /// </summary>
    private async Task OnOutputFinalMeshRendererChangedAsync(CorelessMeshRenderer r)
    {
        r.CurrentToolObject = eToolObject.OutputFinalMesh;
        await r.RefreshToStyle(new Style(true));
    }

    private static Task<XMLConstructionInfo> LoadConstructionInfoAsync(LTSFile f) => f.DeserializeXMLData<XMLConstructionInfo>();

    /// <summary>
    /// Items are rotated rather than moved while a plunger of a round platform is chosen.
    /// </summary>
    private static bool ComputeItemInteractionMode(int platformIdx, int plungerIdx, bool rectangular)
        => !rectangular && platformIdx != -1 && plungerIdx != -1;

    /// <summary>
    /// The material label stands where the group label stands on round platforms.
    /// </summary>
    private static bool ComputeShowMaterialLabel(bool rectangular) => rectangular;

    /// <summary>
    /// Runs when platforms are added or removed: the platforms are numbered again, with no number
    /// when only one is left (as SyncConfigurationAsync names them).
    /// </summary>
    private void OnPlatformNamesChanged(IList<string> names, IReadOnlyCollection<PrintStudioPlatform> platforms)
    {
        int index = 0;
        foreach (var pla in platforms)
            pla.DisplayName.Set(Resources.GetString("Message_PS_PlatformX", platforms.Count == 1 ? string.Empty : $"{++index}"));
    }

    // The watcher list shows the unassigned items that still have their source file.
    private static bool IsWatcherFilteredItem(PrintStudioItem pi) => pi.Source.Value is not null && !pi.IsAssigned.Value;
    private static IProperty WatcherFilteredItemTrigger1(PrintStudioItem pi) => pi.IsAssigned;
    private static IProperty WatcherFilteredItemTrigger2(PrintStudioItem pi) => pi.Source;

    // Assignable are the items CanAssign accepts; the triggers are its four inputs.
    private static bool IsAssignableItem(PrintStudioItem pi) => pi.CanAssign.Value;
    private static IProperty AssignableItemTrigger1(PrintStudioItem pi) => pi.MissingMaterials;
    private static IProperty AssignableItemTrigger2(PrintStudioItem pi) => pi.Volume;
    private static IProperty AssignableItemTrigger3(PrintStudioItem pi) => pi.Computed;
    private static IProperty AssignableItemTrigger4(PrintStudioItem pi) => pi.Source;

    private static bool IsItemSelected(PrintStudioItem pi) => pi.IsSelected.Value;
    private static IProperty SelectedItemsTrigger(PrintStudioItem pi) => pi.IsSelected;
}
