/*
 * Flips the normals of the objects in input slot 0 by passing them as an array to the shared
 * FlipNormals tool, and returns whether the tool finished successfully.
 */
using Dental.VisLib.Core;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Linq;
using Dental.VisLibPP.Core;
using System.Numerics;
using Dental.VisLibPP.Renderers;
using System.Threading.Tasks;
using static Dental.CAD.ViewModels.GenericToolViewModel;
using Dental.VisLib.Renderer;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels;
public class FlipOrientationViewModel : GenericToolViewModel
{
    #region ctor
    public FlipOrientationViewModel(CtorArgs args) : base(args)
    {
    }
    #endregion

    #region protected methods
    protected override async Task<bool> ExecuteCoreAsync()
    {
        // ToArray collects the slot contents before the tool starts.
        return await Dental.VisLib.Core.Tools.FlipNormals(ConvertInputSlot(0).ToArray()).WaitUntilFinishedAndReportStatus();
    }

    #endregion
}
