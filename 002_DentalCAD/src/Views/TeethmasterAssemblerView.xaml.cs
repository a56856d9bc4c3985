/*
 * WinUI code-behind that derives from TeethmasterAssemblerViewT and supplies the step that loads
 * the view's XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;


namespace Dental.CAD.Views;

public sealed partial class TeethmasterAssemblerView:
    TeethmasterAssemblerViewT
{
    /// <summary>
    /// Sends the base class's InitComponents hook to the XAML-generated InitializeComponent, which
    /// builds the controls declared in this view's markup.
    /// </summary>
    protected override void InitComponents ()
            => InitializeComponent ();
}
