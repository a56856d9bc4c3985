using System.Linq;
using System.Threading.Tasks;
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Renderers;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform
{
    /// <summary>
    /// Attachment setup shared by the platform's renderers: the tool object and the platform's
    /// name as data path. A renderer is shown unless the parent defers merging; a decoration is
    /// read-only and is also shown once a united mesh exists.
    /// </summary>
    private Task SetupRendererAsync(IRenderer n, eToolObject tool, bool decoration = false)
    {
        n.CurrentToolObject = tool;
        n.DataPath = Resources.GetString("Message_PS_OnPlatformX", PlatformIndex + 1);
        if (decoration)
            n.Readonly = true;
        return n.RefreshToStyle(new(!Parent.LatePlatformMerge.Value || (decoration && Parent.HasUnitedMesh)));
    }

    /// <summary>
    /// The platform counts as assigned when it has its own items or any plunger has.
    /// </summary>
    private void ItemsOnCollectionChanged() =>
        AssignedItems.Set(Items.Any() || Plungers.Any(plu => plu.AssignedItems.Value), enforce: false);

    /// <summary>
    /// A new platform mesh handle is named after its platform.
    /// </summary>
    private Task ProcessMesh(eDentalObject o)
    {
        StateMachine.Instance.SetSourceOfHandleNoBlock(o, Resources.GetString("Message_PS_UnionOnPlatformX", PlatformIndex + 1));
        return Task.CompletedTask;
    }
}
