/*
 * Runs the reduce-to-largest-component tool on input slot 0 and returns the tool's success flag,
 * first warning the user when any object was critically reduced.
 */
using Dental.Utils.Parameters;
using Dental.VisLibPP.Core;
using Dental.Utils.MVVM;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLib;
using Dental.Utils;
using Dental.Utils.Popups;
using System.Linq;

namespace Dental.CAD.ViewModels
{
    using Dental.CAD.Tools;

    public class ReduceToLargestComponentViewModel : GenericToolViewModel
    {
        public ReduceToLargestComponentViewModel(CtorArgs args) : base(args)
        {
        }

        protected override async System.Threading.Tasks.Task<bool> ExecuteCoreAsync()
        {
            var ret = await Tools.ReduceToLargestCCAsync(ConvertInputSlot(0));
            // Item2 lists the critically reduced objects. Their display names are joined with
            // commas into one OK dialog, which is awaited before Item1 is returned.
            if (ret.Item2.Any())
            {
                var criticallyReduced = string.Join(", ", ret.Item2.Select(e => e.DisplayName()));
                await MessageBox.ShowOkAsync(Resources.GetString("CCA_CriticallyReducedTitle"), Resources.GetString("CCA_CriticallyReducedText", criticallyReduced));
            }
            return ret.Item1;
        }
    }
}
