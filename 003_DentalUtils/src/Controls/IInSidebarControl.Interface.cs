/*
 * Sidebar content contract: a shown flag, an open storyboard and a closed storyboard, a read-only
 * data context, and a SetState method taking a storyboard.
 */
using Dental.Utils.MVVM.ManagedProperties;

using Microsoft.UI.Xaml.Media.Animation;

namespace Dental.Utils.Controls
{
    public interface IInSidebarControl
    {
        UIPropertyS<bool> IsShownUIP { get; set; }

        Storyboard OpenedState { get; set; }

        Storyboard ClosedState { get; set; }

        object DataContext { get; }

        void SetState(Storyboard state);
    }
}
