/*
 * Runs the Suggest tool once for each output, but only when a registered Suggest match lists that
 * output and its input slots can be matched against the state machine using visible renderers. The
 * result is the AND of all per-output results, so one miss or failure makes it false while the
 * remaining outputs are still processed. Progress advances by one per output.
 */
using System.Linq;
using System.Threading.Tasks;

using Dental.CAD.Tools;
using Dental.Utils.Core;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLib.Managing;
using Dental.VisLibPP.Core;

namespace Dental.CAD.ViewModels;

public class SuggestViewModel : GenericToolViewModel
{
    public SuggestViewModel(CtorArgs args) : base(args) 
    { }

    protected override async Task<bool> ExecuteCoreAsync()
    {
        var status = true;
        using var progress = new ProgressRegion(Outputs.Count);
        foreach (var o in Outputs)
        {
            var foundMatch = false;
            foreach (var m in InputSlotsManager.Instance[ETools.Suggest].Matches)
            {
                if (!m.ParsedResults().Contains(o)) 
                    continue;
                // Only handles that currently have a visible renderer can satisfy the match. The
                // loop goes on through every match even after one has succeeded.
                if (Match<HandleEx>.MakeMatch(m.InputSlots, StateMachine.Instance, h => App.Current.D3DMain.HasVisibleRenderer(h.Handle)))
                    foundMatch = true;
            }
            if (foundMatch)
            {
                // Example: output A succeeds and output B fails, so status ends false.
                status &= await Tools.Tools.Suggest([o]).WaitUntilFinishedAndReportStatus();
            }
            else
            {
                RunningLog.Instance.WriteLine("{0} *** Match for the output '{1}' was not found", nameof(SuggestViewModel), o.FriendlyNameOf());
                status = false;
            }            
            progress.Increment();
        }
        
        return status;
    }
}
