/*
 * Code-behind for a WinUI XAML view that joins the XAML-generated partial class to its base type
 * by pointing the base's initialisation hook at InitializeComponent.
 */
using Dental.VisLib.LibraryReaders.Items;
using Dental.VisLib.Renderer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;
using ViewModels = Dental.CAD.ViewModels;
using Windows.Foundation.Metadata;
using Windows.UI;
using Microsoft.UI.Text;
using System.Buffers;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace Dental.CAD.Views
{
    public sealed partial class FreeFormingView : FreeFormingViewT
    {
        /// <summary>
        /// The base type declares this hook, and the markup's elements and named fields are only in
        /// place after InitializeComponent has run through it.
        /// </summary>
        protected override void InitComponents() => InitializeComponent(); 
    }
}
