/*
 * Code-behind for a WinUI view whose only logic loads its paired XAML markup when the base type's
 * initialization hook runs.
 */
using Dental.CAD.ViewModels;
using Dental.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Dental.CAD.Views;

public sealed partial class MeshEditorEditView : MeshEditorEditViewT
{
    protected override void InitComponents()
    {
        // Named elements from the XAML markup stay null until this generated call runs.
        InitializeComponent();
    }
}
