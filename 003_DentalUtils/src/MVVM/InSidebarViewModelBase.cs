/*
 * Tracks whether the sidebar view is open. Overrides must call the base methods to keep IsVisible
 * correct.
 */
using Dental.Manager.ViewModels;

namespace Dental.Utils.MVVM;

public class InSidebarViewModelBase : AsyncInitViewModelWithHelp
{
    public Boolean IsVisible { get; private set; }
    public virtual void OnOpeningSidebar()
    {
        IsVisible = true;
    }

    public virtual void OnClosingSidebar()
    {
        IsVisible = false;
    }
}
