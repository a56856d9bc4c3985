/*
 * Gives the set-materials expand view a non-generic abstract base over TypedUserControl bound to
 * SetMaterialsExpand, so a concrete view class can derive from it.
 */
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Dental.CAD.ViewModels.Expands;

namespace Dental.CAD.Views
{
    namespace Expands
    {
        public abstract class SetMaterialsExpandViewT : TypedUserControl<SetMaterialsExpand>
        {
            protected SetMaterialsExpandViewT() : base(init: false, initOnSwitch: false)
            { }
        }
    }
}
