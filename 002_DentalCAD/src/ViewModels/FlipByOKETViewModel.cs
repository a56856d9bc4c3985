/*
 * Runs the OKET flip tool on input slot 0 and returns whether it succeeded. The FlipOKETFlag
 * setting's default value decides whether to flip.
 */
using Dental.CAD.Manager;
using Dental.VisLib.Core;
using Dental.Utils.MVVM.RelayCommands;
using System;
using Dental.VisLibPP.Core;
using System.Numerics;
using Dental.VisLibPP.Renderers;
using System.Threading.Tasks;
using static Dental.CAD.ViewModels.GenericToolViewModel;
using Dental.VisLib.Renderer;
using Dental.Utils.Core;

namespace Dental.CAD.ViewModels;
public class FlipByOKETViewModel : GenericToolViewModel
{
    public FlipByOKETViewModel(CtorArgs args) : base(args)
    {
        ;
    }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        NumericParameter flag = SettingsManager.Instance.GetNumericParameter(ENumericParameterEnum.FlipOKETFlag, this);
        float flagValue = 0;
        // A NaN default leaves flagValue at 0, so flip is false; a default of 1 gives true.
        if (!(float.IsNaN(flag.DefaultValue)))
        {
            flagValue = flag.DefaultValue;
        }
        bool flip = flagValue > 0;
        return await Dental.CAD.Tools.Tools.FlipByOKET(ConvertInputSlot(0), flip).WaitUntilFinishedAndReportStatus();
    }
}
