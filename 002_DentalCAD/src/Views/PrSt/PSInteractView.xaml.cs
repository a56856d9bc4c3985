/*
 * Connects this XAML-backed view to its base view type by implementing the base's InitComponents
 * hook with InitializeComponent, which loads the view's markup.
 */
using System.CodeDom.Compiler;
using Dental.CAD.Logic.PrSt;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Dental.CAD.Views.PrSt;

public sealed partial class PSInteractView : PSInteractViewT
{
    protected override void InitComponents() => InitializeComponent();
}
