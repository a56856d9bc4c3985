/*
 * Binds a breadcrumb to its view model and exposes one command that asks the view model to go to
 * that breadcrumb.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.CAD.Models
{
    public class ContextedBreadcrumb : ContextedPlus<Breadcrumb, BreadcrumbViewModel>
    {
        public ContextedBreadcrumb(Breadcrumb a, BreadcrumbViewModel b) : base(a, b) => Cmd = new AsyncRelayCommand(RCCA(nameof(Cmd)), async () => await b.GotoBreadcrumbCmdAsync(a));

        public IRelayCommand Cmd { get; }
    }
}
