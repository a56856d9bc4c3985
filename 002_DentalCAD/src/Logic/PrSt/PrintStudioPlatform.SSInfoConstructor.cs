/*
 * Builds a print-studio platform from its SSInfo data and IDs, then sets up its async properties.
 * Two carving renderers share one read-only, subtrahend setup whose style depends on the parent's
 * merge state. Two mesh backup properties start with empty initializers. A selection-check
 * property creates the mesh when set and resets, then deletes it, when cleared.
 */
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;


namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
{
    public PrintStudioPlatform(string objectID, string? sbxEntryID, SSInfo data)
    {
        Data = data;
        ObjectID = objectID;
        SbxEntryID = sbxEntryID;
        Carvings = AsyncPropertyA<IInstancedRenderer>.Async(async n =>
        {
            n.CurrentToolObject = eToolObject.PrintStudio;
            // The label shows PlatformIndex + 1, so index 0 appears as platform 1.
            n.DataPath = Resources.GetString("Message_PS_OnPlatformX", PlatformIndex + 1);
            n.Readonly = true;
            n.SubtrahendBody = true;
            // The style flag is true when late platform merge is off or the parent already has a
            // united mesh.
            await n.RefreshToStyle(new Style(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh), true);
        });
        // This setup mirrors Carvings, so keep the two blocks in step when changing either.
        Carvings2 = AsyncPropertyA<IGeometryShaderRenderer>.Async(async n =>
        {
            n.CurrentToolObject = eToolObject.PrintStudio;
            n.DataPath = Resources.GetString("Message_PS_OnPlatformX", PlatformIndex + 1);
            n.Readonly = true;
            n.SubtrahendBody = true;
            await n.RefreshToStyle(new Style(!parent.LatePlatformMerge.Value || parent.HasUnitedMesh), true);
        });
        UnitedMeshBackup = AsyncProperty<CorelessMeshRenderer>.Async(_ => { }, true, false);
        SummatedMeshBackup = AsyncProperty<CorelessMeshRenderer>.Async(_ => { }, true, false);
        OnSelectCheckChanged = AsyncProperty<bool>.Async(async self =>
        {
            if (self.Value)
            {
                await CreateMeshAsync();
            }
            else
            {
                // Each step is awaited, so the reset finishes before the delete begins.
                await ResetMeshAndSSInfoAsync();
                await DeleteMeshAsync();
            }
        });
    }
}
