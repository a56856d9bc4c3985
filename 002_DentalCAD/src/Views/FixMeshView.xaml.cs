using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using WinRT;

namespace Dental.CAD.Views
{
    public abstract class FixMeshViewT : TypedUserControl<FixMeshViewModel>
    {
        protected FixMeshViewT() : base(false, false)
        {
        }
    }
}
