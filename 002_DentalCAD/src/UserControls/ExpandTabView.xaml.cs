/*
 * Ties the ExpandTabView XAML markup to its base type, loading it when InitComponents runs.
 */
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Dental.CAD.UserControls;

public sealed partial class ExpandTabView : ExpandTabViewT
{
   /// <summary>
   /// InitializeComponent is generated from the XAML and builds its element tree.
   /// </summary>
   protected override void InitComponents() => InitializeComponent();
}
