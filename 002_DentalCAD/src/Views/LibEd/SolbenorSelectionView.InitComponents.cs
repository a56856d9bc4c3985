/*
 * Completes the partial view by routing the base class's InitComponents override to the
 * XAML-generated InitializeComponent.
 */
#pragma warning disable 1591     // disable warnings on missing comments

namespace Dental.CAD.Views.LibEd;

using Microsoft.UI.Xaml;

using Logic.LibEd;

public sealed partial class SolbenorSelectionView : SolbenorSelectionViewT
{
   protected override void InitComponents() => InitializeComponent();
}
