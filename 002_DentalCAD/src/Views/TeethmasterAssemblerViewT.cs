using Dental.CAD.Effects;
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class TeethmasterAssemblerViewT : TypedUserControl<TeethmasterAssemblerViewModel>
{
    /// <summary>
    /// Passes false for both base flags, so the DataContext is not set by default and events are
    /// not unsubscribed.
    /// </summary>
    protected TeethmasterAssemblerViewT() : base(isDefaultDataContext: false, areEventsToBeUnsubscribed: false) {}
}
