using Dental.CAD.ViewModels;
using Dental.Utils;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
#pragma warning disable IDE0130
namespace Dental.CAD.Views;
#pragma warning restore IDE0130

/// <summary>
/// Non-generic base so a XAML view can derive from it with this view model.
/// </summary>
public abstract class CMDTViewT : TypedUserControl<CMDTViewModel>
{
    protected CMDTViewT() : base( false, false ) {}
}
