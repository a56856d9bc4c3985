/*
 * Gives views a non-generic abstract base that fixes the typed user control to the mesh
 * registration view model.
 */
using Dental.CAD.ViewModels;
using Dental.Utils.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.Views;

public abstract class MeshRegistrationViewT : TypedUserControl<MeshRegistrationViewModel>
{
    /// <summary>
    /// Protected, so only derived views can construct it; both base constructor flags are always
    /// false.
    /// </summary>
    protected MeshRegistrationViewT() : base(false, false) { }
}
