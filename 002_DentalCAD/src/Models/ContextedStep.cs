/*
 * Binds a step to the breadcrumb view model and exposes one command that asks the view model to go
 * to that step.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.CAD.Models
{
    public class ContextedStep : ContextedPlus<Step, BreadcrumbViewModel>
    {
        public ContextedStep(Step a, BreadcrumbViewModel b) : base(a, b) => Cmd = new AsyncRelayCommand(RCCA(nameof(Cmd)), async () => await b.GotoStepCmdAsync(a));

        public IRelayCommand Cmd { get; }
    }
}
