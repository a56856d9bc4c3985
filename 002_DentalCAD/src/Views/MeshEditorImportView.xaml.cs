/*
 * Declares an abstract, non-generic base type that fixes the typed user control to the mesh-editor
 * import view model.
 */
using CommunityToolkit.WinUI;

using Dental.CAD.ViewModels;
using Dental.Utils.Controls;

using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using Path = System.IO.Path;
using Windows.Foundation;

namespace Dental.CAD.Views;

public abstract class MeshEditorImportViewT : TypedUserControl<MeshEditorImportViewModel>
{
    /// <summary>
    /// Both base constructor flags are fixed to false, so derived views cannot choose them.
    /// </summary>
    protected MeshEditorImportViewT() : base(false, false)
    {
    }
}
