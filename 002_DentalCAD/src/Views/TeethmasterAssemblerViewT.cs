/*
 * Abstract typed base for views on TeethmasterAssemblerViewModel; its constructor passes false for
 * both the init and initOnSwitch base flags.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

namespace Dental.CAD.Views;

public abstract class TeethmasterAssemblerViewT : TypedUserControl<TeethmasterAssemblerViewModel>
{
    protected TeethmasterAssemblerViewT() : base(init: false, initOnSwitch: false) {}
}
